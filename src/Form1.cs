/*
 * Main window that turns a folder of XML files into a spreadsheet named Reporte.xlsx saved in that
 * same folder, with an optional online check of each parsed document. A license flag gates
 * generation. It is set once by a startup check deferred from the Shown event, and again by every
 * license dialog result. The generate button's state mirrors the flag. A BackgroundWorker does the
 * reading and validation off the UI thread and streams progress strings into the list box. It
 * hands back a positional result array that the completion handler unpacks, and a polling task
 * turns the worker's cancellation request into a token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using WinFormsApp = System.Windows.Forms.Application;
using WinFormsCheckBox = System.Windows.Forms.CheckBox;
using WinFormsForm = System.Windows.Forms.Form;
using WinFormsFolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsProgressBar = System.Windows.Forms.ProgressBar;
using WinFormsTextBox = System.Windows.Forms.TextBox;
using WinFormsListBox = System.Windows.Forms.ListBox;
namespace Xml_report
{
    public class Form1 : WinFormsForm
    {
        /// <summary>
        /// One worker is reused for every run; the generate handler checks IsBusy so a second click
        /// while running is ignored rather than starting a parallel run.
        /// </summary>
        private BackgroundWorker worker;

        // Licenciamiento
        private readonly LicenseStore _licenseStore;
        private readonly LicenseService _licenseService;
        /// <summary>
        /// Read by the generate handler and ActualizarEstadoBoton; written by the startup check and
        /// after every license dialog closes.
        /// </summary>
        private bool _hasValidLicense;
        /// <summary>
        /// Makes the startup license check run once even if Shown is raised again.
        /// </summary>
        private bool _startupLicenseCheckStarted;

        public Form1()
        {
            InitializeComponent();

            // Icono embebido en el .exe
            try
            {
                // Any failure here is swallowed and the form keeps its default icon.
                this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(WinFormsApp.ExecutablePath);
            }
            catch { }

            // Inicializar licenciamiento (ver _startupLicenseCheckStarted para ejecutar después de crear handle)
            _licenseStore = new LicenseStore();
            _licenseService = new LicenseService(_licenseStore);

            // Handlers are attached once here; ProgressChanged and RunWorkerCompleted are raised
            // on the UI thread when the run is started from it, so they may touch controls.
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        /// <summary>
        /// When called off the UI thread it re-posts itself and returns at once, so a caller on
        /// another thread sees the flag before the dialog has run; on the UI thread the modal
        /// dialog blocks and the flag is current on return.
        /// </summary>
        private void ShowLicenseDialog(bool forceActivation, bool closeOnCancel = false)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Windows.Forms.MethodInvoker(() => ShowLicenseDialog(forceActivation, closeOnCancel)));
                return;
            }

            using var dlg = new Xml_report.Forms.LicenseDialog(_licenseStore, _licenseService, forceActivation);
            var result = dlg.ShowDialog(this);
            // Only an OK result counts as licensed; Cancel or closing the dialog clears the flag
            // even if it was true before.
            _hasValidLicense = result == System.Windows.Forms.DialogResult.OK;
            ActualizarEstadoBoton();

            // sin licencia y closeOnCancel: cerrar app para no dejar al usuario sin licencia
            if (!_hasValidLicense && closeOnCancel)
            {
                // Used for the forced-activation paths, so dismissing that dialog closes this form
                // instead of leaving it open without a license.
                Close();
            }
            else if (_hasValidLicense && !IsDisposed)
            {
                // Brings the form back in front after the modal dialog closes.
                Show();
                Activate();
                BringToFront();
            }
        }

        /// <summary>
        /// The button text doubles as state: after a folder is chosen it reads "Nueva selección",
        /// and the next click clears the path, list and progress instead of opening the dialog; the
        /// literal must match the one set below.
        /// </summary>
        public void btnSeleccionarDirectorio_Click(object sender, EventArgs e)
        {
            if (btnSeleccionarDirectorio.Text == "Nueva selección")
            {
                folderPath = string.Empty;
                txtRuta.Text = string.Empty;
                lbArchivos.Items.Clear();
                progressBar.Value = 0;
                btnSeleccionarDirectorio.Text = "Seleccionar";
            }
            else
            {
                var dialog = new WinFormsFolderBrowserDialog();
                // Cancelling the folder dialog leaves the previous selection and button text
                // untouched.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    folderPath = dialog.SelectedPath;
                    txtRuta.Text = folderPath;
                    btnSeleccionarDirectorio.Text = "Nueva selección";
                }
            }
        }


        /// <summary>
        /// On the UI thread ShowLicenseDialog runs synchronously, so the flag can be rechecked
        /// right after it to decide whether to continue.
        /// </summary>
        private void btnGenerar_Click(object sender, EventArgs e)
        {
            if (!_hasValidLicense)
            {
                ShowLicenseDialog(forceActivation: false, closeOnCancel: false);
                if (!_hasValidLicense)
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(folderPath))
            {
                WinFormsMessageBox.Show("Seleccione un directorio con archivos XML.", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }
            if (worker.IsBusy)
            {
                return;
            }
            // The checkbox is read here on the UI thread and passed in; the array order (folder,
            // then flag) must match the unpacking in Worker_DoWork.
            worker.RunWorkerAsync(new object[] { folderPath, chkValidarSat.Checked });
        }

        /// <summary>
        /// Runs on a pool thread. It loads each XML, parses accepted ones into CfdiDocument
        /// objects, optionally validates them in batches, then writes the spreadsheet; any thrown
        /// exception ends up in e.Error for the completion handler.
        /// </summary>
        private void Worker_DoWork(object? sender, DoWorkEventArgs e)
        {
            var args = (object[])e.Argument!;
            string path = (string)args[0];
            bool validarEnLineaSat = (bool)args[1];

            // Only files directly in the folder are matched; subfolders are not searched.
            var xmlFiles = Directory.GetFiles(path, "*.xml");

            // leer primero los datos basicos de CFDI 4.0 y luego validar en SAT
            List<CfdiDocument> allDocs = new List<CfdiDocument>();
            // The total counts every matched file, including skipped and failed ones, and is the
            // denominator for file progress.
            int total = xmlFiles.Length;
            int erroresCount = 0;
            int satConsulted = 0;
            int satFailures = 0;

            using var cancellation = new System.Threading.CancellationTokenSource();

            Task? cancelWatcher = null;

            try
            {
                // Polls the worker every 100 ms and cancels the token when cancellation is
                // pending; it also stops once the token is cancelled, which the finally block
                // relies on.
                cancelWatcher = Task.Run(async () =>
                {
                    while (!cancellation.IsCancellationRequested)
                    {
                        if (worker.CancellationPending)
                        {
                            cancellation.Cancel();
                            return;
                        }

                        await Task.Delay(100).ConfigureAwait(false);
                    }
                });

                for (int i = 0; i < total; i++)
                {
                    // Checked once per file, so a cancel takes effect between files and lands in
                    // the OperationCanceledException catch.
                    cancellation.Token.ThrowIfCancellationRequested();
                    var xmlFile = xmlFiles[i];
                    var fileName = Path.GetFileName(xmlFile);
                    var doc = new XmlDocument();
                    try
                    {
                        // The file is loaded here only to inspect its root element; CfdiReader
                        // reads it again from the path.
                        doc.Load(xmlFile);
                    }
                    catch (Exception ex) when (ex is XmlException || ex is IOException)
                    {
                        erroresCount++;
                        ReportFileProgress(i + 1, total, $"{fileName} - XML inválido o ilegible", always: true);
                        continue;
                    }
                    // A root carrying a lowercase "version" attribute is reported and left out of
                    // the report, but not counted as an error.
                    if (doc.DocumentElement!.Attributes["version"] != null)
                    {
                        // version cfdi 3.2
                        ReportFileProgress(i + 1, total, $"{fileName} ver. 3.2 no se incluira en el reporte", always: true);
                    }
                    else
                    {
                        try
                        {
                            var reader = new CfdiReader();
                            var cfdiDoc = reader.Read(xmlFile);
                            //guardar datos de xml en la lista
                            if (cfdiDoc != null)
                            {
                                allDocs.Add(cfdiDoc);
                            }
                            else
                            {
                                erroresCount++;
                                ReportFileProgress(i + 1, total, $"{fileName} - no se pudo leer", always: true);
                                continue;
                            }
                        }
                        catch (ReaderException ex)
                        {
                            erroresCount++;
                            ReportFileProgress(i + 1, total, $"{fileName} - Error: {ex.Message}", always: true);
                            continue;
                        }
                        catch (Exception)
                        {
                            // Any other failure is counted as an error but produces no line in the
                            // list.
                            erroresCount++;
                            continue;
                        }
                        // Successful files go through the throttled path, so not every name
                        // appears in the list.
                        ReportFileProgress(i + 1, total, fileName);
                    }
                }

                // Validation runs only when the checkbox was set and at least one document parsed.
                if (validarEnLineaSat && allDocs.Count > 0)
                {
                    using var validationService = new SatCfdiValidationService();
                    validationService.ValidateBatchesAsync(allDocs, cancellation.Token, (processed, batchNumber) =>
                    {
                        // The callback gives a running processed count and a 1-based batch number;
                        // starting at (batchNumber - 1) * BatchSize visits only that batch's
                        // documents. For example, with BatchSize 50, batch 2 reporting processed =
                        // 100 covers indexes 50 to 99.
                        for (int resultIndex = (batchNumber - 1) * SatCfdiValidationService.BatchSize; resultIndex < processed; resultIndex++)
                        {
                            var result = allDocs[resultIndex].SatValidation;
                            // Both counters depend on this exact message text; any other message
                            // counts as a failure, and success also requires a consultation date.
                            if (result.FechaConsulta.HasValue && result.Mensaje == "Consulta SAT completada")
                            {
                                satConsulted++;
                            }

                            if (result.Mensaje != "Consulta SAT completada")
                            {
                                satFailures++;
                            }
                        }

                        // Percent here is against parsed documents, not all files, so the bar
                        // restarts for this phase: 30 of 120 gives 25.
                        worker.ReportProgress(total == 0 ? 0 : processed * 100 / allDocs.Count, $"SAT {processed} / {allDocs.Count} - lote {batchNumber}");
                    }).GetAwaiter().GetResult();
                }

                // Generar Excel
                try
                {
                    // The report is written with whatever documents parsed, even when validation
                    // reported failures.
                    var writer = new ExcelReportWriter();
                    // The fixed name overwrites any earlier report, and the completion handler
                    // rebuilds the same path to open it.
                    var excelPath = Path.Combine(path, "Reporte.xlsx");
                    writer.WriteReport(allDocs, excelPath);
                }
                catch (InvalidOperationException ex) when (ex.Message.Contains("License"))
                {
                    // Catch order matters: the filtered license case must come before the general
                    // catch, and an InvalidOperationException without "License" in its message
                    // falls through to the last catch. Each rethrow carries a user-facing message
                    // that the completion handler shows as is.
                    throw new Exception($"Error de licencia de EPPlus: {ex.Message}");
                }
                catch (IOException ioEx)
                {
                    throw new Exception($"No se pudo guardar el archivo. Cerrá el Excel si está abierto y volvé a intentar.\n\nDetalle: {ioEx.Message}");
                }
                catch (UnauthorizedAccessException uaEx)
                {
                    throw new Exception($"No hay permisos para guardar en esta carpeta. Probá ejecutando como Administrador.\n\nDetalle: {uaEx.Message}");
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error al guardar el archivo de Excel: {ex.Message}");
                }

                // Positional result: total, errors, folder, validation flag, completed
                // consultations, failures; the completion handler reads the same indexes.
                e.Result = new object[] { total, erroresCount, path, validarEnLineaSat, satConsulted, satFailures };
            }
            catch (OperationCanceledException)
            {
                // Setting Cancel makes e.Cancelled true in the completion handler, which then
                // skips reading the result.
                e.Cancel = true;
            }
            finally
            {
                // Cancelling ends the watcher loop, and waiting on it keeps the watcher from
                // touching the token source after the using declaration disposes it.
                cancellation.Cancel();
                if (cancelWatcher != null)
                {
                    cancelWatcher.GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Throttles list output: a message is sent for every 10th file, the last file, or when
        /// always is set. With 25 files, unforced messages come at 10, 20 and 25; the percent uses
        /// integer division, so 7 of 25 gives 28.
        /// </summary>
        private void ReportFileProgress(int processed, int total, string message, bool always = false)
        {
            if (!always && processed != total && processed % 10 != 0)
            {
                return;
            }

            worker.ReportProgress(total == 0 ? 0 : processed * 100 / total, message);
        }

        /// <summary>
        /// Every ReportProgress call in this class passes a message, so each update also adds one
        /// list line.
        /// </summary>
        private void Worker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
            if (e.UserState != null)
            {
                lbArchivos.Items.Add(e.UserState.ToString()!);
            }
        }

        private void Worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Error and Cancelled are checked first because reading Result throws in either case.
            if (e.Error != null)
            {
                WinFormsMessageBox.Show(e.Error.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            if (e.Cancelled)
            {
                lbArchivos.Items.Add("Proceso cancelado.");
                return;
            }

            var result = e.Result as object[];
            if (result == null)
            {
                return;
            }

            int total = (int)result[0];
            int errores = (int)result[1];
            string path = (string)result[2];
            bool validarEnLineaSat = (bool)result[3];
            int satConsulted = (int)result[4];
            int satFailures = (int)result[5];

            // This total includes skipped and unreadable files, not just those in the report.
            lbArchivos.Items.Add($"Total de archivos leidos: {total}");
            if (errores > 0)
            {
                lbArchivos.Items.Add($"Archivos con errores: {errores}");
            }
            if (validarEnLineaSat)
            {
                lbArchivos.Items.Add($"Validación SAT: {satConsulted} consultas completadas, {satFailures} incidencias técnicas. El reporte se generó de todos modos.");
            }

            try
            {
                // Opens the spreadsheet with whatever program the shell associates with it;
                // failure only shows where the file was saved.
                Process.Start(new ProcessStartInfo(System.IO.Path.Combine(path, "Reporte.xlsx")) { UseShellExecute = true });
            }
            catch
            {
                // no es crítico si no abre; el archivo ya ta guardado
                WinFormsMessageBox.Show($"El reporte se generó correctamente en:\n{path}\\Reporte.xlsx\n\nNo se pudo abrir automáticamente. Abrí el archivo manualmente desde esa ubicación.", "Reporte generado", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Deferring the check with BeginInvoke lets the form finish showing before any license
        /// dialog appears over it.
        /// </summary>
        private void Form1_Shown(object? sender, EventArgs e)
        {
            if (_startupLicenseCheckStarted)
            {
                return;
            }

            _startupLicenseCheckStarted = true;

            BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                // The form may have been closed between posting and running this callback.
                if (IsDisposed || Disposing)
                {
                    return;
                }

                // verificación de licencia al arranque
                var lic = _licenseStore.LoadLicense();
                // With no saved license or an empty serial, the dialog opens without forcing
                // activation or closing the app.
                if (lic == null || string.IsNullOrEmpty(lic.Serial))
                {
                    // sin licencia: abrir diálogo de activación (sin cerrar app si canceló todavía)
                    ShowLicenseDialog(forceActivation: false, closeOnCancel: false);
                }
                else
                {
                    // con licencia guardada revisar si sigue OK contra el servidor
                    try
                    {
                        var status = _licenseService.CheckLicense(lic);
                        // The server status decides the flag when the call succeeds.
                        _hasValidLicense = status.IsValid;
                        if (!_hasValidLicense)
                        {
                            // licencia vencida o revocada: forzar activación y cerrar enseguida si cancela
                            ShowLicenseDialog(forceActivation: true, closeOnCancel: true);
                        }
                    }
                    catch
                    {
                        // offline: permitir uso si la licencia de app no expiró según la última activación
                        if (lic.Expires.HasValue && lic.Expires.Value < DateTime.UtcNow)
                        {
                            ShowLicenseDialog(forceActivation: true, closeOnCancel: true);
                        }
                        else
                        {
                            // A saved license with no Expires value is also accepted while the
                            // check cannot complete.
                            _hasValidLicense = true;
                        }
                    }
                }

                // Needed for the paths that set the flag directly without a dialog, so the button
                // always ends up matching the final flag.
                ActualizarEstadoBoton();
            }));
        }

        /// <summary>
        /// Disables the generate button and shows the unlicensed text and grey color whenever the
        /// flag is false.
        /// </summary>
        private void ActualizarEstadoBoton()
        {
            btnGenerar.Enabled = _hasValidLicense;
            if (!_hasValidLicense)
            {
                btnGenerar.Text = "Generar Excel — Sin licencia";
                btnGenerar.BackColor = System.Drawing.Color.FromArgb(160, 160, 160);
            }
            else
            {
                btnGenerar.Text = "Generar Excel";
                btnGenerar.BackColor = System.Drawing.Color.FromArgb(113, 75, 103);
            }
        }

        /// <summary>
        /// Lets the user reopen the dialog at any time; an OK there enables generation, anything
        /// else disables it.
        /// </summary>
        private void menuLicenciaEstado_Click(object? sender, EventArgs e)
        {
            ShowLicenseDialog(forceActivation: false, closeOnCancel: false);
        }

        /// <summary>
        /// Opens the purchase page in the default browser; failures are ignored.
        /// </summary>
        private void menuLicenciaComprar_Click(object? sender, EventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://vendor.example") { UseShellExecute = true });
            }
            catch { }
        }

        /// <summary>
        /// Opens the support contact in the default handler; failures are ignored.
        /// </summary>
        private void menuLicenciaSoporte_Click(object? sender, EventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://wa.me/529990000000") { UseShellExecute = true });
            }
            catch { }
        }

        private void lblWeb_Click(object? sender, EventArgs e)
        {
            try { Process.Start(new ProcessStartInfo("https://vendor.example") { UseShellExecute = true }); } catch { }
        }

        private void lblWsp_Click(object? sender, EventArgs e)
        {
            try { Process.Start(new ProcessStartInfo("https://wa.me/529990000000") { UseShellExecute = true }); } catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds and lays out every control and attaches the Click handlers. It also attaches the
        /// Shown handler that starts the license check, so that check depends on this wiring.
        /// </summary>
        private void InitializeComponent()
        {
            progressBar = new WinFormsProgressBar();
            menuStrip = new System.Windows.Forms.MenuStrip();
            menuLicencia = new System.Windows.Forms.ToolStripMenuItem();
            menuLicenciaEstado = new System.Windows.Forms.ToolStripMenuItem();
            menuLicenciaSeparator = new System.Windows.Forms.ToolStripSeparator();
            menuLicenciaComprar = new System.Windows.Forms.ToolStripMenuItem();
            menuLicenciaSoporte = new System.Windows.Forms.ToolStripMenuItem();
            pnlHeader = new System.Windows.Forms.Panel();
            lblTitulo = new System.Windows.Forms.Label();
            lblVersion = new System.Windows.Forms.Label();
            pnlCard = new System.Windows.Forms.Panel();
            btnGenerar = new System.Windows.Forms.Button();
            lblAyuda = new System.Windows.Forms.Label();
            chkValidarSat = new WinFormsCheckBox();
            btnSeleccionarDirectorio = new System.Windows.Forms.Button();
            txtRuta = new WinFormsTextBox();
            lblInstruccion = new System.Windows.Forms.Label();
            lbArchivos = new WinFormsListBox();
            pnlFooter = new System.Windows.Forms.Panel();
            lblWeb = new System.Windows.Forms.Label();
            lblWsp = new System.Windows.Forms.Label();
            menuStrip.SuspendLayout();
            pnlHeader.SuspendLayout();
            pnlCard.SuspendLayout();
            pnlFooter.SuspendLayout();
            SuspendLayout();

            // menu strip
            menuStrip.BackColor = System.Drawing.Color.FromArgb(113, 75, 103);
            menuStrip.Font = new System.Drawing.Font("Segoe UI", 9F);
            menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { menuLicencia });
            menuStrip.Location = new System.Drawing.Point(0, 0);
            menuStrip.Name = "menuStrip";
            menuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            menuStrip.Size = new System.Drawing.Size(520, 24);
            menuStrip.TabIndex = 0;
            menuStrip.Text = "menuStrip";

            menuLicencia.ForeColor = System.Drawing.Color.White;
            menuLicencia.Name = "menuLicencia";
            menuLicencia.Size = new System.Drawing.Size(63, 20);
            menuLicencia.Text = "Licencia";
            menuLicencia.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                menuLicenciaEstado,
                menuLicenciaSeparator,
                menuLicenciaComprar,
                menuLicenciaSoporte
            });

            menuLicenciaEstado.Name = "menuLicenciaEstado";
            menuLicenciaEstado.Size = new System.Drawing.Size(180, 22);
            menuLicenciaEstado.Text = "Estado de licencia...";
            menuLicenciaEstado.Click += menuLicenciaEstado_Click;

            menuLicenciaSeparator.Name = "menuLicenciaSeparator";
            menuLicenciaSeparator.Size = new System.Drawing.Size(177, 6);

            menuLicenciaComprar.Name = "menuLicenciaComprar";
            menuLicenciaComprar.Size = new System.Drawing.Size(180, 22);
            menuLicenciaComprar.Text = "¿Cómo comprar?";
            menuLicenciaComprar.Click += menuLicenciaComprar_Click;

            menuLicenciaSoporte.Name = "menuLicenciaSoporte";
            menuLicenciaSoporte.Size = new System.Drawing.Size(180, 22);
            menuLicenciaSoporte.Text = "Soporte";
            menuLicenciaSoporte.Click += menuLicenciaSoporte_Click;

            // header panel
            pnlHeader.BackColor = System.Drawing.Color.FromArgb(113, 75, 103);
            pnlHeader.Controls.Add(lblTitulo);
            pnlHeader.Controls.Add(lblVersion);
            pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            pnlHeader.Location = new System.Drawing.Point(0, 24);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new System.Drawing.Size(520, 56);
            pnlHeader.TabIndex = 1;

            lblTitulo.AutoSize = true;
            lblTitulo.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold);
            lblTitulo.ForeColor = System.Drawing.Color.White;
            lblTitulo.Location = new System.Drawing.Point(16, 14);
            lblTitulo.Name = "lblTitulo";
            lblTitulo.Size = new System.Drawing.Size(118, 25);
            lblTitulo.TabIndex = 0;
            lblTitulo.Text = "XML a Excel";

            lblVersion.AutoSize = true;
            lblVersion.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular);
            lblVersion.ForeColor = System.Drawing.Color.FromArgb(210, 180, 200);
            lblVersion.Location = new System.Drawing.Point(140, 19);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(46, 15);
            lblVersion.TabIndex = 1;
            lblVersion.Text = "v1.0.4.0";

            // card panel (fondo blanco con padding)
            pnlCard.BackColor = System.Drawing.Color.White;
            pnlCard.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlCard.Controls.Add(btnGenerar);
            pnlCard.Controls.Add(lblAyuda);
            pnlCard.Controls.Add(chkValidarSat);
            pnlCard.Controls.Add(btnSeleccionarDirectorio);
            pnlCard.Controls.Add(txtRuta);
            pnlCard.Controls.Add(lblInstruccion);
            pnlCard.Location = new System.Drawing.Point(12, 96);
            pnlCard.Name = "pnlCard";
            pnlCard.Size = new System.Drawing.Size(496, 158);
            pnlCard.TabIndex = 2;

            chkValidarSat.AutoSize = true;
            chkValidarSat.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular);
            chkValidarSat.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            chkValidarSat.Location = new System.Drawing.Point(14, 52);
            chkValidarSat.Name = "chkValidarSat";
            chkValidarSat.Size = new System.Drawing.Size(218, 19);
            chkValidarSat.TabIndex = 2;
            chkValidarSat.Text = "Validar CFDI en línea con el SAT";
            chkValidarSat.UseVisualStyleBackColor = true;
            chkValidarSat.Checked = false;

            // boton generar
            btnGenerar.BackColor = System.Drawing.Color.FromArgb(113, 75, 103);
            btnGenerar.FlatAppearance.BorderSize = 0;
            btnGenerar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnGenerar.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            btnGenerar.ForeColor = System.Drawing.Color.White;
            btnGenerar.Location = new System.Drawing.Point(185, 102);
            btnGenerar.Name = "btnGenerar";
            btnGenerar.Size = new System.Drawing.Size(150, 38);
            btnGenerar.TabIndex = 2;
            btnGenerar.Text = "Generar Excel";
            btnGenerar.UseVisualStyleBackColor = false;
            btnGenerar.Click += btnGenerar_Click;

            // label ayuda
            lblAyuda.AutoSize = true;
            lblAyuda.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Regular);
            lblAyuda.ForeColor = System.Drawing.Color.FromArgb(100, 116, 139);
            lblAyuda.Location = new System.Drawing.Point(148, 79);
            lblAyuda.Name = "lblAyuda";
            lblAyuda.Size = new System.Drawing.Size(228, 13);
            lblAyuda.TabIndex = 4;
            lblAyuda.Text = "El Excel se generará en la misma carpeta";

            // boton seleccionar carpeta
            btnSeleccionarDirectorio.BackColor = System.Drawing.Color.FromArgb(33, 183, 153);
            btnSeleccionarDirectorio.FlatAppearance.BorderSize = 0;
            btnSeleccionarDirectorio.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnSeleccionarDirectorio.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            btnSeleccionarDirectorio.ForeColor = System.Drawing.Color.White;
            btnSeleccionarDirectorio.Location = new System.Drawing.Point(14, 21);
            btnSeleccionarDirectorio.Name = "btnSeleccionarDirectorio";
            btnSeleccionarDirectorio.Size = new System.Drawing.Size(100, 28);
            btnSeleccionarDirectorio.TabIndex = 0;
            btnSeleccionarDirectorio.Text = "Seleccionar";
            btnSeleccionarDirectorio.UseVisualStyleBackColor = false;
            btnSeleccionarDirectorio.Click += btnSeleccionarDirectorio_Click;

            // textbox ruta
            txtRuta.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            txtRuta.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtRuta.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular);
            txtRuta.Location = new System.Drawing.Point(120, 22);
            txtRuta.Name = "txtRuta";
            txtRuta.ReadOnly = true;
            txtRuta.Size = new System.Drawing.Size(358, 23);
            txtRuta.TabIndex = 1;

            // label instruccion
            lblInstruccion.AutoSize = true;
            lblInstruccion.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            lblInstruccion.ForeColor = System.Drawing.Color.FromArgb(30, 41, 59);
            lblInstruccion.Location = new System.Drawing.Point(11, 4);
            lblInstruccion.Name = "lblInstruccion";
            lblInstruccion.Size = new System.Drawing.Size(244, 15);
            lblInstruccion.TabIndex = 5;
            lblInstruccion.Text = "Seleccioná la carpeta con tus XMLs";

            // progress
            progressBar.Location = new System.Drawing.Point(12, 268);
            progressBar.Name = "progressBar";
            progressBar.Size = new System.Drawing.Size(496, 23);
            progressBar.TabIndex = 3;

            // list
            lbArchivos.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            lbArchivos.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lbArchivos.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Regular);
            lbArchivos.FormattingEnabled = true;
            lbArchivos.ItemHeight = 13;
            lbArchivos.Location = new System.Drawing.Point(12, 300);
            lbArchivos.Name = "lbArchivos";
            lbArchivos.Size = new System.Drawing.Size(496, 106);
            lbArchivos.TabIndex = 4;

            // footer
            pnlFooter.BackColor = System.Drawing.Color.FromArgb(248, 250, 252);
            pnlFooter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            pnlFooter.Controls.Add(lblWeb);
            pnlFooter.Controls.Add(lblWsp);
            pnlFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnlFooter.Location = new System.Drawing.Point(0, 424);
            pnlFooter.Name = "pnlFooter";
            pnlFooter.Size = new System.Drawing.Size(520, 28);
            pnlFooter.TabIndex = 5;

            lblWeb.AutoSize = true;
            lblWeb.Cursor = System.Windows.Forms.Cursors.Hand;
            lblWeb.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            lblWeb.ForeColor = System.Drawing.Color.FromArgb(113, 75, 103);
            lblWeb.Location = new System.Drawing.Point(12, 5);
            lblWeb.Name = "lblWeb";
            lblWeb.Size = new System.Drawing.Size(100, 13);
            lblWeb.TabIndex = 0;
            lblWeb.Text = "https://vendor.example";
            lblWeb.Click += lblWeb_Click;

            lblWsp.AutoSize = true;
            lblWsp.Cursor = System.Windows.Forms.Cursors.Hand;
            lblWsp.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Bold);
            lblWsp.ForeColor = System.Drawing.Color.FromArgb(33, 183, 153);
            lblWsp.Location = new System.Drawing.Point(310, 5);
            lblWsp.Name = "lblWsp";
            lblWsp.Size = new System.Drawing.Size(100, 13);
            lblWsp.TabIndex = 1;
            lblWsp.Text = "WhatsApp: 9990 000000";
            lblWsp.Click += lblWsp_Click;

            // form1
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(240, 242, 245);
            ClientSize = new System.Drawing.Size(520, 452);
            Controls.Add(pnlFooter);
            Controls.Add(lbArchivos);
            Controls.Add(progressBar);
            Controls.Add(pnlCard);
            Controls.Add(pnlHeader);
            Controls.Add(menuStrip);
            Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MainMenuStrip = menuStrip;
            MaximizeBox = false;
            Shown += Form1_Shown;
            Name = "Form1";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "XML a Excel - Reportes CFDI";

            menuStrip.ResumeLayout(false);
            menuStrip.PerformLayout();
            pnlHeader.ResumeLayout(false);
            pnlHeader.PerformLayout();
            pnlCard.ResumeLayout(false);
            pnlCard.PerformLayout();
            pnlFooter.ResumeLayout(false);
            pnlFooter.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private IContainer components;
        private WinFormsTextBox txtRuta;
        private WinFormsCheckBox chkValidarSat;
        private WinFormsListBox lbArchivos;
        /// <summary>
        /// Empty means no folder is selected; the selection button sets and clears it, and the
        /// generate handler refuses to run while it is empty.
        /// </summary>
        private string folderPath = string.Empty;
        private WinFormsProgressBar progressBar;

        // controles menu licencia
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuLicencia;
        private System.Windows.Forms.ToolStripMenuItem menuLicenciaEstado;
        private System.Windows.Forms.ToolStripSeparator menuLicenciaSeparator;
        private System.Windows.Forms.ToolStripMenuItem menuLicenciaComprar;
        private System.Windows.Forms.ToolStripMenuItem menuLicenciaSoporte;

        // controles de diseño
        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Label lblTitulo;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Panel pnlCard;
        private System.Windows.Forms.Label lblInstruccion;
        private System.Windows.Forms.Button btnSeleccionarDirectorio;
        private System.Windows.Forms.Button btnGenerar;
        private System.Windows.Forms.Label lblAyuda;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.Label lblWeb;
        private System.Windows.Forms.Label lblWsp;
    }
}
