/*
 * The faults the user simulates. The listener reads them when it answers a ~HS host status query.
 */
namespace ZebraEmulator.Core.Network;

public sealed class PrinterState
{
    public bool Paused { get; set; }
    public bool PaperOut { get; set; }
    public bool HeadOpen { get; set; }
    public bool RibbonOut { get; set; }
}
