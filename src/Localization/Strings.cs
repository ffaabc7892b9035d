/*
 * The window's fixed texts in the language in use. The language is read at start, so the window
 * takes them once; a new language needs a restart.
 */
using ZebraEmulator.Core.Localization;

namespace ZebraEmulator.App.Localization;

/// <summary>
/// Every property is computed again on each read and hands Text.T the Portuguese, English and
/// Spanish wording in that order; the arguments are positional, so a text put in the wrong place
/// shows in the wrong language.
/// </summary>
public static class Strings
{
    /// <summary>
    /// The program's name is the same in every language, so it does not go through Text.T.
    /// </summary>
    public static string AppName => "Zebra Emulator";
    public static string Settings => Text.T("Configurações", "Settings", "Configuración");
    public static string LanguageAuto => Text.T("Automático", "Automatic", "Automático");
    public static string UploadFiles => Text.T("Abrir arquivo", "Open file", "Abrir archivo");
    public static string RescanLabels => Text.T("Renderizar de novo", "Render again", "Renderizar de nuevo");
    public static string NewSession => Text.T("Limpar histórico", "Clear history", "Borrar historial");
    /// <summary>
    /// The question speaks of every job; in the tests, clearing the history empties the list and
    /// removes the jobs folder.
    /// </summary>
    public static string ConfirmClear => Text.T("Apagar todos os jobs do histórico?", "Delete every job in the history?", "¿Borrar todos los trabajos del historial?");
    public static string Delete => Text.T("Apagar", "Delete", "Borrar");
    public static string Cancel => Text.T("Cancelar", "Cancel", "Cancelar");
    public static string SelectLanguage => Text.T("Idioma", "Language", "Idioma");
    public static string Restart => Text.T("Reiniciar para trocar o idioma", "Restart to change the language", "Reiniciar para cambiar el idioma");
    public static string MailboxLabel => Text.T("Jobs recebidos", "Received jobs", "Trabajos recibidos");
    /// <summary>
    /// The hint names both ways a job arrives, through the printer's network port or an opened
    /// file, in each of the three versions.
    /// </summary>
    public static string WaitingForJobs => Text.T("Aguardando jobs. Envie ZPL para a porta da impressora ou abra um arquivo.", "Waiting for jobs. Send ZPL to the printer's port or open a file.", "Esperando trabajos. Envíe ZPL al puerto de la impresora o abra un archivo.");
    public static string Incomplete => Text.T("Incompleto", "Incomplete", "Incompleto");
    public static string Fit => Text.T("Ajustar à janela", "Fit to window", "Ajustar a la ventana");
    public static string CopyZpl => Text.T("Copiar ZPL", "Copy ZPL", "Copiar ZPL");
    public static string ExportPng => Text.T("Exportar PNG", "Export PNG", "Exportar PNG");
    public static string ExportPdf => Text.T("Exportar PDF", "Export PDF", "Exportar PDF");
    public static string RestoreZpl => Text.T("Restaurar original", "Restore original", "Restaurar original");
    /// <summary>
    /// The trailing ellipsis is the single character …, not three dots, in all three versions.
    /// </summary>
    public static string Rendering => Text.T("Renderizando…", "Rendering…", "Renderizando…");
    /// <summary>
    /// In the tests, turning on Printer.UseLabelary adds a second preview beside the local one.
    /// </summary>
    public static string RenderMode => Text.T("Comparar com o renderizador online", "Compare with the online renderer", "Comparar con el renderizador en línea");
    public static string Printer => Text.T("Impressora", "Printer", "Impresora");
    public static string Port => Text.T("Porta", "Port", "Puerto");
    public static string LocalOnly => Text.T("Só este computador", "This computer only", "Solo este equipo");
    public static string Apply => Text.T("Aplicar", "Apply", "Aplicar");
    /// <summary>
    /// The unit, millimetres, is part of the text in all three versions.
    /// </summary>
    public static string LabelSize => Text.T("Etiqueta (mm)", "Label (mm)", "Etiqueta (mm)");
    public static string MaxJobs => Text.T("Máximo de jobs no histórico", "Most jobs in the history", "Máximo de trabajos en el historial");
    public static string Faults => Text.T("Simular falhas", "Simulate faults", "Simular fallos");
    /// <summary>
    /// This text and the next three name printer states; the tests set PaperOut and HeadOpen on the
    /// printer view model under the same names.
    /// </summary>
    public static string Paused => Text.T("Pausada", "Paused", "En pausa");
    public static string PaperOut => Text.T("Sem papel", "Paper out", "Sin papel");
    public static string HeadOpen => Text.T("Cabeça aberta", "Head open", "Cabezal abierto");
    public static string RibbonOut => Text.T("Sem ribbon", "Ribbon out", "Sin cinta");
    public static string CheckForUpdates => Text.T("Procurar atualizações", "Check for updates", "Buscar actualizaciones");
    public static string CheckNow => Text.T("Verificar agora", "Check now", "Comprobar ahora");
    public static string Download => Text.T("Baixar", "Download", "Descargar");
    public static string Terms => Text.T("Termos", "Terms", "Términos");
    public static string Dismiss => Text.T("Dispensar", "Dismiss", "Descartar");
    public static string DataFolder => Text.T("Pasta de dados", "Data folder", "Carpeta de datos");
    public static string OpenFolder => Text.T("Abrir pasta", "Open folder", "Abrir carpeta");
    public static string ActivityLog => Text.T("Atividade", "Activity", "Actividad");
    public static string DropFiles => Text.T("Solte arquivos .zpl para abrir", "Drop .zpl files to open them", "Suelte archivos .zpl para abrirlos");
}
