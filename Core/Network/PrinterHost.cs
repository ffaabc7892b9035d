/*
 * The emulated network printer: a raw TCP listener (port 9100 by default). Each connection's bytes,
 * until the sender closes it or stays idle, make one PrintJob. A ~HS host status query is answered
 * on the same connection from State; a connection that carried nothing but queries raises no job.
 * Events are raised on the synchronization context that created the host (the UI thread in the
 * app), or directly where there is none.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZebraEmulator.Core.Localization;
using ZebraEmulator.Core.Models;

namespace ZebraEmulator.Core.Network;

public sealed class PrinterHost
{
    /// <summary>A sender that keeps the connection open but sends nothing for this long has finished its job.</summary>
    private static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(2);

    private readonly SynchronizationContext? _context = SynchronizationContext.Current;
    private TcpListener? _listener;
    private CancellationTokenSource? _stop;
    private Task? _acceptLoop;

    public event Action<PrintJob>? JobReceived;
    public event Action<PrinterLogEntry>? Log;

    public PrinterOptions Options { get; private set; } = new();
    public PrinterState State { get; } = new();

    /// <summary>The port actually listened on while running; null while stopped.</summary>
    public int? BoundPort { get; private set; }

    private static string Origin => Text.T("Impressora", "Printer", "Impresora");

    public async Task StartAsync(PrinterOptions options)
    {
        await StopAsync();
        Options = options;
        var listener = new TcpListener(options.BindAddress, options.Port);
        try
        {
            listener.Start();
        }
        catch (SocketException error)
        {
            var message = error.SocketErrorCode == SocketError.AddressAlreadyInUse
                ? Text.T($"A porta {options.Port} já está em uso por outro programa", $"Port {options.Port} is already in use by another program", $"El puerto {options.Port} ya está en uso por otro programa")
                : Text.T($"Não foi possível abrir a porta {options.Port}", $"Could not open port {options.Port}", $"No se pudo abrir el puerto {options.Port}") + ": " + error.Message;
            Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, Origin, message, PrinterLogLevel.Error));
            throw new ListenerStartException(message, error);
        }

        _listener = listener;
        BoundPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        _stop = new CancellationTokenSource();
        var stop = _stop.Token;
        _acceptLoop = Task.Run(() => AcceptLoopAsync(listener, stop));
        Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, Origin, Text.T("Escutando em", "Listening on", "Escuchando en") + $" {options.BindAddress}:{BoundPort}"));
    }

    public async Task StopAsync()
    {
        if (_listener is null)
            return;

        _stop!.Cancel();
        _listener.Stop();
        try
        {
            await _acceptLoop!;
        }
        catch (Exception error) when (error is OperationCanceledException or SocketException or ObjectDisposedException)
        {
        }

        _listener = null;
        BoundPort = null;
        Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, Origin, Text.T("Desligada", "Turned off", "Apagada")));
    }

    /// <summary>Parses a file's bytes as a job from "arquivo:" + name, or returns null when it holds no label.</summary>
    public PrintJob? JobFromFile(byte[] data, string name)
    {
        var job = new PrintJob(data, "arquivo:" + name, DateTimeOffset.Now);
        return job.Labels.Count == 0 ? null : job;
    }

    private async Task AcceptLoopAsync(TcpListener listener, CancellationToken stop)
    {
        while (!stop.IsCancellationRequested)
        {
            var client = await listener.AcceptTcpClientAsync(stop);
            _ = HandleConnectionAsync(client, stop);
        }
    }

    private async Task HandleConnectionAsync(TcpClient client, CancellationToken stop)
    {
        using var _ = client;
        var remote = (IPEndPoint)client.Client.RemoteEndPoint!;
        var endPoint = $"{remote.Address.MapToIPv4()}:{remote.Port}";
        var stream = client.GetStream();
        var data = new MemoryStream();
        var buffer = new byte[8192];
        var answered = 0;

        try
        {
            while (true)
            {
                using var idle = CancellationTokenSource.CreateLinkedTokenSource(stop);
                idle.CancelAfter(IdleTimeout);
                int read;
                try
                {
                    read = await stream.ReadAsync(buffer, idle.Token);
                }
                catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                {
                    break;
                }

                if (read == 0)
                    break;

                data.Write(buffer, 0, read);
                // Only the new bytes, with the two before them where a ~HS may have been split.
                var from = Math.Max(0, (int)data.Length - read - 2);
                var queries = CountStatusQueries(data.GetBuffer().AsSpan(from, (int)data.Length - from));
                for (var i = 0; i < queries; i++)
                {
                    await stream.WriteAsync(HostStatus(), stop);
                    Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, endPoint, Text.T("Status respondido (~HS)", "Status answered (~HS)", "Estado respondido (~HS)")));
                }
                answered += queries;
            }
        }
        catch (Exception error) when (error is IOException or SocketException)
        {
            Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, endPoint, Text.T("Conexão interrompida", "Connection broken", "Conexión interrumpida") + ": " + error.Message, PrinterLogLevel.Warning));
        }
        catch (OperationCanceledException)
        {
            return;
        }

        if (data.Length == 0)
            return;

        var job = new PrintJob(data.ToArray(), endPoint, DateTimeOffset.Now);
        if (job.Labels.Count == 0 && job.Downloads.Count == 0)
        {
            if (answered == 0)
                Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, endPoint, Text.T("Nenhuma etiqueta em", "No label in", "Ninguna etiqueta en") + " " + Formats.Bytes(data.Length), PrinterLogLevel.Warning));
            return;
        }

        Raise(Log, new PrinterLogEntry(DateTimeOffset.Now, endPoint, Text.T("Job recebido", "Job received", "Trabajo recibido") + ": " + Formats.Labels(job.Labels.Count) + " · " + Formats.Bytes(data.Length),
            job.IsIncomplete ? PrinterLogLevel.Warning : PrinterLogLevel.Info));
        Raise(JobReceived, job);
    }

    private static int CountStatusQueries(ReadOnlySpan<byte> span)
    {
        var count = 0;
        for (int at; (at = span.IndexOf("~HS"u8)) >= 0; span = span[(at + 3)..])
            count++;
        return count;
    }

    /// <summary>
    /// The three status strings of the ZPL host status reply, each between STX and ETX. The flags
    /// are paper out and pause in the first, head up and ribbon out in the second.
    /// </summary>
    private byte[] HostStatus()
    {
        static char Flag(bool value) => value ? '1' : '0';
        var first = $"030,{Flag(State.PaperOut)},{Flag(State.Paused)},0000,000,0,0,0,000,0,0,0";
        var second = $"000,0,{Flag(State.HeadOpen)},{Flag(State.RibbonOut)},1,0,0,0,00000000,0,000";
        const string third = "1234,0";
        return Encoding.ASCII.GetBytes($"\u0002{first}\u0003\r\n\u0002{second}\u0003\r\n\u0002{third}\u0003\r\n");
    }

    private void Raise<T>(Action<T>? handler, T value)
    {
        if (handler is null)
            return;

        if (_context is null)
            handler(value);
        else
            _context.Post(_ => handler(value), null);
    }
}
