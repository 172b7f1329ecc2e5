/*
 * Shows a modal license dialog that reads the saved license from a LicenseStore and shows its
 * status. It also lets the user start a demo or activate a serial through a LicenseService. Every
 * network-bound call runs on a ThreadPool worker, and its result is passed back to the UI thread
 * through TryBeginInvoke. TryBeginInvoke drops any update once closing has started, using the
 * _isClosing flag that OnFormClosing sets. After a successful activation or recovery, the dialog
 * reloads the license from the store, shows it, and closes with DialogResult.OK. Salir closes with
 * Cancel.
 */
#nullable disable
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace Xml_report.Forms
{
    public class LicenseDialog : Form
    {
        private readonly LicenseStore _licenseStore;
        private readonly LicenseService _licenseService;
        /// <summary>
        /// When true, ConfigureUI shows the expired message and hides the demo panel before looking
        /// at the stored license. No stored license info is shown and no background demo recovery
        /// starts; only serial activation is offered.
        /// </summary>
        private readonly bool _forceActivation;
        /// <summary>
        /// Refreshed from _licenseStore.LoadLicense() after each successful activation or recovery,
        /// so the panel shows what the store holds rather than the service's return value.
        /// </summary>
        private LicenseData _storedLicense;
        /// <summary>
        /// Set by OnFormClosing and read by TryBeginInvoke both before posting and when the posted
        /// delegate runs. This stops worker callbacks from touching controls after closing has
        /// begun.
        /// </summary>
        private bool _isClosing;

        #region Controles de diseño

        private System.ComponentModel.IContainer components;
        private Label lblTitulo;
        private Panel panelEstado;
        private Label lblEstadoMensaje;
        private Panel pnlDemo;
        private Label lblDemoTitulo;
        private Label lblDemoDescripcion;
        private Button btnActivarDemo;
        private Panel pnlSerial;
        private Label lblSerialTitulo;
        private Label lblSerialDescripcion;
        private TextBox txtSerial;
        private Label lblSerialMensaje;
        private Button btnActivarSerial;
        private Panel panelInfoLicencia;
        private Label lblBadgeEstado;
        private Label lblInfoSerial;
        private Label lblInfoTipo;
        private Label lblInfoActivado;
        private Label lblInfoExpira;
        private Label lblInfoDiasRestantes;
        private Panel pnlSoporte;
        private Label lblSoporteTitulo;
        private Label lblSoporteWeb;
        private Label lblSoporteWhatsApp;
        private Button btnSalir;
        private Button btnContinuar;
        private Label lblMachineIdTitulo;
        private Label lblMachineIdValor;
        private Button btnCopiarMachineId;

        #endregion

        public LicenseDialog(LicenseStore licenseStore, LicenseService licenseService, bool forceActivation = false)
        {
            // Must run first, because every later step reads or writes the controls it creates.
            InitializeComponent();

            try
            {
                // If the icon can't be extracted from the executable, the form keeps its default
                // icon and the error is ignored.
                this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch { }
            _licenseStore = licenseStore;
            _licenseService = licenseService;
            _forceActivation = forceActivation;

            // Continue starts disabled and is only enabled by ConfigureUI, ShowLicenseInfo or a
            // successful activation, so the user can't close with OK without a license.
            btnContinuar.Enabled = false;

            // Loaded before ConfigureUI because ConfigureUI branches on _storedLicense.
            _storedLicense = _licenseStore.LoadLicense();
            ConfigureUI();

            try
            {
                // On failure the label shows "No disponible", and the copy button will then copy
                // that text.
                var machineId = _licenseStore.GetMachineId();
                lblMachineIdValor.Text = machineId;
            }
            catch
            {
                lblMachineIdValor.Text = "No disponible";
            }
        }

        #region Gestión de interfaz

        /// <summary>
        /// Configura la UI inicial: muestra la información de la licencia guardada si existe;
        /// si no, intenta recuperar la demo en segundo plano.
        /// </summary>
        private void ConfigureUI()
        {
            // Forced mode returns before the stored-license checks, so even a saved license is not
            // displayed here.
            if (_forceActivation)
            {
                SetEstadoPanel("Tu licencia ha expirado. Ingresá un código de licencia para continuar usando la aplicación.", Color.FromArgb(255, 243, 224));
                pnlDemo.Visible = false;
                btnContinuar.Enabled = false;
                return;
            }

            // The serial check comes first, so a license that has a serial and type "demo" gets
            // the serial message. The SetEstadoPanel call after ShowLicenseInfo replaces the
            // status text that ShowLicenseInfo set.
            if (_storedLicense != null && !string.IsNullOrEmpty(_storedLicense.Serial))
            {
                ShowLicenseInfo(_storedLicense);
                HideActivationSections(true);
                btnContinuar.Enabled = true;
                SetEstadoPanel("Ya tienes una licencia activada con código.", Color.FromArgb(227, 242, 253));
                return;
            }

            // Matches a demo license without a serial; the type comparison is exact and
            // case-sensitive, unlike FormatLicenseType.
            if (_storedLicense != null && _storedLicense.LicenseType == "demo")
            {
                ShowLicenseInfo(_storedLicense);
                HideActivationSections(true);
                btnContinuar.Enabled = true;
                SetEstadoPanel("Demo activada.", Color.FromArgb(227, 242, 253));
                return;
            }

            // Nothing is stored, so the dialog offers activation and quietly tries recovery in the
            // background.
            SetEstadoPanel("No tienes una licencia activada. Puedes usar la demo gratuita.", Color.FromArgb(227, 242, 253));

            // Demo recovery en background con TryBeginInvoke
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Any exception is swallowed, leaving the dialog in its no-license state with the
                // activation buttons usable.
                try
                {
                    var machineId = _licenseStore.GetMachineId();
                    var recovered = _licenseService.TryRecoverDemo(machineId);
                    // On success the UI shows what LoadLicense returns, not the recovered object;
                    // if the store returns null, the screen does not change.
                    if (recovered != null && recovered.IsValid)
                    {
                        // Runs while the constructor is still executing. If the worker finishes
                        // before the form's handle exists, TryBeginInvoke drops this update and
                        // the recovery is not shown.
                        TryBeginInvoke(new MethodInvoker(() =>
                        {
                            _storedLicense = _licenseStore.LoadLicense();
                            if (_storedLicense != null)
                            {
                                ShowLicenseInfo(_storedLicense);
                                HideActivationSections(true);
                                btnContinuar.Enabled = true;
                                SetEstadoPanel("Demo recuperada automáticamente.", Color.FromArgb(76, 175, 80));
                            }
                        }));
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// Every status change goes through here, so the last call wins for both the text and the
        /// background colour.
        /// </summary>
        private void SetEstadoPanel(string message, Color backColor)
        {
            lblEstadoMensaje.Text = message;
            panelEstado.BackColor = backColor;
        }

        /// <summary>
        /// Hides only the child controls, not pnlDemo or pnlSerial themselves, so their borders
        /// stay. panelInfoLicencia sits at the same location and is added to Controls before them,
        /// so it is drawn over both panels.
        /// </summary>
        private void HideActivationSections(bool hide)
        {
            lblDemoTitulo.Visible = !hide;
            lblDemoDescripcion.Visible = !hide;
            btnActivarDemo.Visible = !hide;
            lblSerialTitulo.Visible = !hide;
            lblSerialDescripcion.Visible = !hide;
            txtSerial.Visible = !hide;
            lblSerialMensaje.Visible = !hide;
            btnActivarSerial.Visible = !hide;
        }

        /// <summary>
        /// Also hides the activation controls, so any caller that shows license info leaves the
        /// user only Continue or Salir.
        /// </summary>
        private void ShowLicenseInfo(LicenseData license)
        {
            panelInfoLicencia.Visible = true;
            HideActivationSections(true);

            lblInfoSerial.Text = $"Serial: {license.Serial ?? "—"}";
            lblInfoTipo.Text = $"Tipo: {FormatLicenseType(license.LicenseType)}";
            // A null ActivatedAt shows "—" through the null-conditional and ?? chain.
            lblInfoActivado.Text = "Activado: " + (license.ActivatedAt?.ToLocalTime().ToString("dd/MM/yyyy") ?? "—");

            if (license.Expires.HasValue)
            {
                lblInfoExpira.Text = $"Expira: {license.Expires.Value.ToLocalTime():dd/MM/yyyy}";
                // The cast truncates toward zero. Expires 2.7 days after now gives 2, and 0.6 days
                // gives 0, which the branch below already treats as expired. The subtraction uses
                // UtcNow, while the dates are shown after ToLocalTime.
                var diasRestantes = (int)(license.Expires.Value - DateTime.UtcNow).TotalDays;
                lblInfoDiasRestantes.Text = $"Días restantes: {diasRestantes}";

                // The check is less than or equal to zero, so a license with less than one full
                // day left already shows EXPIRADA and disables Continue.
                if (diasRestantes <= 0)
                {
                    lblBadgeEstado.Text = "EXPIRADA";
                    lblBadgeEstado.BackColor = Color.FromArgb(244, 67, 54);
                    SetEstadoPanel("Licencia expirada. Contacta a soporte para renovar.", Color.FromArgb(255, 235, 238));
                    btnContinuar.Enabled = false;
                }
                else
                {
                    lblBadgeEstado.Text = "ACTIVA";
                    lblBadgeEstado.BackColor = Color.FromArgb(76, 175, 80);
                    SetEstadoPanel("Licencia activa.", Color.FromArgb(232, 245, 233));
                    btnContinuar.Enabled = true;
                }
            }
            else
            {
                lblInfoExpira.Text = "Expira: Sin expiración";
                lblInfoDiasRestantes.Text = "Días restantes: N/A";
                lblBadgeEstado.Text = "ACTIVA";
                lblBadgeEstado.BackColor = Color.FromArgb(76, 175, 80);

                SetEstadoPanel("Licencia activa.", Color.FromArgb(232, 245, 233));
                btnContinuar.Enabled = true;
            }
        }

        /// <summary>
        /// Matching is case-insensitive through ToLowerInvariant. An unknown type is returned as
        /// given, for example "Enterprise" stays "Enterprise", and null becomes "Desconocido".
        /// </summary>
        private static string FormatLicenseType(string type)
        {
            if (type == null) return "Desconocido";
            switch (type.ToLowerInvariant())
            {
                case "demo": return "Demo";
                case "single":
                case "single-user": return "Individual";
                case "multi":
                case "multi-user": return "Multiusuario";
                default: return type;
            }
        }

        #endregion

        #region Eventos de activación

        private void BtnActivarDemo_Click(object sender, EventArgs e)
        {
            // Disabling the button stops a second click from starting a parallel activation while
            // the worker runs.
            btnActivarDemo.Enabled = false;
            btnActivarDemo.Text = "Activando...";
            lblSerialMensaje.Visible = false;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var machineId = _licenseStore.GetMachineId();
                    var result = _licenseService.ActivateDemo(machineId);

                    TryBeginInvoke(new MethodInvoker(() =>
                    {
                        // On success the dialog closes at once with OK; the ShowLicenseInfo call
                        // only matters while Close is in progress.
                        if (result.Success)
                        {
                            SetEstadoPanel("Demo activada correctamente.", Color.FromArgb(76, 175, 80));
                            _storedLicense = _licenseStore.LoadLicense();
                            if (_storedLicense != null)
                            {
                                ShowLicenseInfo(_storedLicense);
                            }
                            btnContinuar.Enabled = true;

                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            // Recovery is chosen by a substring of the server message, so this
                            // branch depends on that exact Spanish wording. btnActivarDemo stays
                            // disabled until TryRecoverAndClose reports a failure.
                            if (result.Message != null && result.Message.Contains("ya usó el período demo"))
                            {
                                SetEstadoPanel("Recuperando demo anterior...", Color.FromArgb(255, 160, 0));
                                TryRecoverAndClose();
                            }
                            else
                            {
                                SetEstadoPanel(result.Message ?? "Error al activar demo.", Color.FromArgb(244, 67, 54));
                                btnActivarDemo.Enabled = true;
                                btnActivarDemo.Text = "Activar demo gratuita";
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // The exception is captured by the lambda and shown on the UI thread; the
                    // button is re-enabled so the user can retry.
                    TryBeginInvoke(new MethodInvoker(() =>
                    {
                        SetEstadoPanel($"Error: {ex.Message}", Color.FromArgb(244, 67, 54));
                        btnActivarDemo.Enabled = true;
                        btnActivarDemo.Text = "Activar demo gratuita";
                    }));
                }
            });
        }

        /// <summary>
        /// Recovers a demo on a worker thread. It closes with OK if TryRecoverDemo returns a valid
        /// result, and otherwise re-enables the demo button with a support message. Exception
        /// details are not shown here, unlike BtnActivarDemo_Click.
        /// </summary>
        private void TryRecoverAndClose()
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var machineId = _licenseStore.GetMachineId();
                    var recovery = _licenseService.TryRecoverDemo(machineId);

                    TryBeginInvoke(new MethodInvoker(() =>
                    {
                        if (recovery != null && recovery.IsValid)
                        {
                            SetEstadoPanel("Demo recuperada correctamente.", Color.FromArgb(76, 175, 80));
                            _storedLicense = _licenseStore.LoadLicense();
                            if (_storedLicense != null)
                            {
                                ShowLicenseInfo(_storedLicense);
                            }
                            btnContinuar.Enabled = true;

                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            SetEstadoPanel("No se pudo recuperar la demo. Contacta a soporte.", Color.FromArgb(244, 67, 54));
                            btnActivarDemo.Enabled = true;
                            btnActivarDemo.Text = "Activar demo gratuita";
                        }
                    }));
                }
                catch
                {
                    TryBeginInvoke(new MethodInvoker(() =>
                    {
                        SetEstadoPanel("Error al recuperar demo. Contacta a soporte.", Color.FromArgb(244, 67, 54));
                        btnActivarDemo.Enabled = true;
                        btnActivarDemo.Text = "Activar demo gratuita";
                    }));
                }
            });
        }

        private void BtnActivarSerial_Click(object sender, EventArgs e)
        {
            // The input is normalized before sending. For example, " abc-12 " becomes "ABC-12", so
            // case and surrounding spaces never reach ActivateSerial.
            var serial = txtSerial.Text.Trim().ToUpperInvariant();
            // An empty or whitespace-only entry is rejected locally without starting a worker.
            if (string.IsNullOrEmpty(serial) || serial.Trim().Length == 0)
            {
                lblSerialMensaje.Text = "Ingresa el código de licencia.";
                lblSerialMensaje.ForeColor = Color.FromArgb(244, 67, 54);
                lblSerialMensaje.Visible = true;
                return;
            }

            btnActivarSerial.Enabled = false;
            btnActivarSerial.Text = "Activando...";
            lblSerialMensaje.Visible = false;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var machineId = _licenseStore.GetMachineId();
                    // The value is captured before queuing, so later edits to txtSerial do not
                    // affect this request. The second argument is always passed as an empty
                    // string.
                    var result = _licenseService.ActivateSerial(serial, "", machineId);

                    TryBeginInvoke(new MethodInvoker(() =>
                    {
                        if (result.Success)
                        {
                            SetEstadoPanel("Licencia activada correctamente.", Color.FromArgb(76, 175, 80));
                            _storedLicense = _licenseStore.LoadLicense();
                            if (_storedLicense != null)
                            {
                                ShowLicenseInfo(_storedLicense);
                            }
                            btnContinuar.Enabled = true;
                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        else
                        {
                            SetEstadoPanel(result.Message ?? "Error al activar licencia.", Color.FromArgb(244, 67, 54));
                            // A failure message is shown both in the status panel and under the
                            // text box, so it stays visible next to the input.
                            lblSerialMensaje.Text = result.Message ?? "Error al activar licencia.";
                            lblSerialMensaje.ForeColor = Color.FromArgb(244, 67, 54);
                            lblSerialMensaje.Visible = true;
                            btnActivarSerial.Enabled = true;
                            btnActivarSerial.Text = "Activar";
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Unlike a failed result, an exception updates only the status panel and
                    // leaves lblSerialMensaje hidden.
                    TryBeginInvoke(new MethodInvoker(() =>
                    {
                        SetEstadoPanel($"Error: {ex.Message}", Color.FromArgb(244, 67, 54));
                        btnActivarSerial.Enabled = true;
                        btnActivarSerial.Text = "Activar";
                    }));
                }
            });
        }

        /// <summary>
        /// Only reachable once btnContinuar has been enabled by a valid or displayed license.
        /// </summary>
        private void BtnContinuar_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// CancelButton points to btnSalir, so pressing Esc also ends here with Cancel.
        /// </summary>
        private void BtnSalir_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The flag is set before the base handler runs, so any callback that runs later sees
            // it, even if a handler cancels the close.
            _isClosing = true;
            base.OnFormClosing(e);
        }

        private void TryBeginInvoke(MethodInvoker callback)
        {
            // This first check avoids posting at all when the handle is missing or the form is
            // closing. Before the handle exists, BeginInvoke could not be used.
            if (_isClosing || IsDisposed || Disposing || !IsHandleCreated)
                return;

            try
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    // Checked again on the UI thread, because the form may start closing between
                    // the post and the run.
                    if (!_isClosing && !IsDisposed && !Disposing)
                    {
                        callback();
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                // Handle não disponível: ignorar silenciosamente
            }
        }

        private void BtnCopiarMachineId_Click(object sender, EventArgs e)
        {
            try
            {
                Clipboard.SetText(lblMachineIdValor.Text);
                btnCopiarMachineId.Text = "✅ Copiado";
                // Each click starts its own timer, which stops and disposes itself on its first
                // Tick and restores the label after 2000 ms. Clipboard failures are ignored.
                var timer = new System.Windows.Forms.Timer { Interval = 2000 };
                timer.Tick += (s, args) =>
                {
                    timer.Stop();
                    timer.Dispose();
                    btnCopiarMachineId.Text = "📋 Copiar";
                };
                timer.Start();
            }
            catch { }
        }

        private void LblSoporteWeb_Click(object sender, EventArgs e)
        {
            try
            {
                // UseShellExecute lets the system open the address with the default handler;
                // failures are ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://soporte.example") { UseShellExecute = true });
            }
            catch { }
        }

        private void LblSoporteWhatsApp_Click(object sender, EventArgs e)
        {
            try
            {
                // Opened the same way as the web link, and errors are ignored in the same way.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://wa.me/520000000000") { UseShellExecute = true });
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so this branch only runs if
            // something fills it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Diseño

        /// <summary>
        /// Builds the layout. panelInfoLicencia starts where pnlDemo does and is 150 pixels tall,
        /// so it also covers the top of pnlSerial, which begins at 188. The Machine ID controls are
        /// created last but are still added to Controls before ResumeLayout.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitulo = new Label();
            this.panelEstado = new Panel();
            this.lblEstadoMensaje = new Label();
            this.pnlDemo = new Panel();
            this.btnActivarDemo = new Button();
            this.lblDemoDescripcion = new Label();
            this.lblDemoTitulo = new Label();
            this.pnlSerial = new Panel();
            this.btnActivarSerial = new Button();
            this.txtSerial = new TextBox();
            this.lblSerialMensaje = new Label();
            this.lblSerialDescripcion = new Label();
            this.lblSerialTitulo = new Label();
            this.panelInfoLicencia = new Panel();
            this.lblBadgeEstado = new Label();
            this.lblInfoSerial = new Label();
            this.lblInfoTipo = new Label();
            this.lblInfoActivado = new Label();
            this.lblInfoExpira = new Label();
            this.lblInfoDiasRestantes = new Label();
            this.pnlSoporte = new Panel();
            this.lblSoporteWhatsApp = new Label();
            this.lblSoporteWeb = new Label();
            this.lblSoporteTitulo = new Label();
            this.btnSalir = new Button();
            this.btnContinuar = new Button();

            this.panelEstado.SuspendLayout();
            this.pnlDemo.SuspendLayout();
            this.pnlSerial.SuspendLayout();
            this.panelInfoLicencia.SuspendLayout();
            this.pnlSoporte.SuspendLayout();
            this.SuspendLayout();

            // lblTitulo
            this.lblTitulo.AutoSize = true;
            this.lblTitulo.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
            this.lblTitulo.ForeColor = Color.FromArgb(113, 75, 103);
            this.lblTitulo.Location = new Point(12, 9);
            this.lblTitulo.Name = "lblTitulo";
            this.lblTitulo.Size = new Size(196, 25);
            this.lblTitulo.TabIndex = 0;
            this.lblTitulo.Text = "Estado de la licencia";

            // panelEstado
            this.panelEstado.BackColor = Color.FromArgb(227, 242, 253);
            this.panelEstado.Controls.Add(this.lblEstadoMensaje);
            this.panelEstado.Location = new Point(12, 40);
            this.panelEstado.Name = "panelEstado";
            this.panelEstado.Size = new Size(496, 40);
            this.panelEstado.TabIndex = 1;

            // lblEstadoMensaje
            this.lblEstadoMensaje.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.lblEstadoMensaje.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblEstadoMensaje.Location = new Point(8, 12);
            this.lblEstadoMensaje.Name = "lblEstadoMensaje";
            this.lblEstadoMensaje.Size = new Size(480, 15);
            this.lblEstadoMensaje.TabIndex = 0;
            this.lblEstadoMensaje.Text = "No tienes una licencia activada.";
            this.lblEstadoMensaje.TextAlign = ContentAlignment.MiddleLeft;

            // pnlDemo
            this.pnlDemo.BorderStyle = BorderStyle.FixedSingle;
            this.pnlDemo.Controls.Add(this.btnActivarDemo);
            this.pnlDemo.Controls.Add(this.lblDemoDescripcion);
            this.pnlDemo.Controls.Add(this.lblDemoTitulo);
            this.pnlDemo.Location = new Point(12, 96);
            this.pnlDemo.Name = "pnlDemo";
            this.pnlDemo.Size = new Size(496, 78);
            this.pnlDemo.TabIndex = 2;

            // btnActivarDemo
            this.btnActivarDemo.BackColor = Color.FromArgb(33, 183, 153);
            this.btnActivarDemo.FlatAppearance.BorderSize = 0;
            this.btnActivarDemo.FlatStyle = FlatStyle.Flat;
            this.btnActivarDemo.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnActivarDemo.ForeColor = Color.White;
            this.btnActivarDemo.Location = new Point(9, 42);
            this.btnActivarDemo.Name = "btnActivarDemo";
            this.btnActivarDemo.Size = new Size(190, 28);
            this.btnActivarDemo.TabIndex = 0;
            this.btnActivarDemo.Text = "Activar demo gratuita";
            this.btnActivarDemo.UseVisualStyleBackColor = false;
            this.btnActivarDemo.Click += new EventHandler(this.BtnActivarDemo_Click);

            // lblDemoDescripcion
            this.lblDemoDescripcion.AutoSize = true;
            this.lblDemoDescripcion.Font = new Font("Segoe UI", 8F);
            this.lblDemoDescripcion.ForeColor = Color.FromArgb(100, 116, 139);
            this.lblDemoDescripcion.Location = new Point(210, 46);
            this.lblDemoDescripcion.Name = "lblDemoDescripcion";
            this.lblDemoDescripcion.Size = new Size(271, 13);
            this.lblDemoDescripcion.TabIndex = 1;
            this.lblDemoDescripcion.Text = "20 días gratis. Todas las funciones incluidas.";

            // lblDemoTitulo
            this.lblDemoTitulo.AutoSize = true;
            this.lblDemoTitulo.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblDemoTitulo.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblDemoTitulo.Location = new Point(6, 6);
            this.lblDemoTitulo.Name = "lblDemoTitulo";
            this.lblDemoTitulo.Size = new Size(103, 19);
            this.lblDemoTitulo.TabIndex = 0;
            this.lblDemoTitulo.Text = "Prueba gratuita";

            // pnlSerial
            this.pnlSerial.BorderStyle = BorderStyle.FixedSingle;
            this.pnlSerial.Controls.Add(this.btnActivarSerial);
            this.pnlSerial.Controls.Add(this.txtSerial);
            this.pnlSerial.Controls.Add(this.lblSerialMensaje);
            this.pnlSerial.Controls.Add(this.lblSerialDescripcion);
            this.pnlSerial.Controls.Add(this.lblSerialTitulo);
            this.pnlSerial.Location = new Point(12, 188);
            this.pnlSerial.Name = "pnlSerial";
            this.pnlSerial.Size = new Size(496, 92);
            this.pnlSerial.TabIndex = 5;

            // btnActivarSerial
            this.btnActivarSerial.BackColor = Color.FromArgb(113, 75, 103);
            this.btnActivarSerial.FlatAppearance.BorderSize = 0;
            this.btnActivarSerial.FlatStyle = FlatStyle.Flat;
            this.btnActivarSerial.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnActivarSerial.ForeColor = Color.White;
            this.btnActivarSerial.Location = new Point(356, 55);
            this.btnActivarSerial.Name = "btnActivarSerial";
            this.btnActivarSerial.Size = new Size(126, 28);
            this.btnActivarSerial.TabIndex = 4;
            this.btnActivarSerial.Text = "Activar";
            this.btnActivarSerial.UseVisualStyleBackColor = false;
            this.btnActivarSerial.Click += new EventHandler(this.BtnActivarSerial_Click);

            // txtSerial
            this.txtSerial.BorderStyle = BorderStyle.FixedSingle;
            this.txtSerial.Font = new Font("Consolas", 11F);
            this.txtSerial.Location = new Point(11, 56);
            this.txtSerial.Name = "txtSerial";
            this.txtSerial.Size = new Size(335, 25);
            this.txtSerial.TabIndex = 3;

            // lblSerialMensaje
            this.lblSerialMensaje.AutoSize = true;
            this.lblSerialMensaje.Font = new Font("Segoe UI", 8F);
            this.lblSerialMensaje.ForeColor = Color.FromArgb(230, 97, 111);
            this.lblSerialMensaje.Location = new Point(9, 84);
            this.lblSerialMensaje.Name = "lblSerialMensaje";
            this.lblSerialMensaje.Size = new Size(0, 13);
            this.lblSerialMensaje.TabIndex = 5;

            // lblSerialDescripcion
            this.lblSerialDescripcion.AutoSize = true;
            this.lblSerialDescripcion.Font = new Font("Segoe UI", 8F);
            this.lblSerialDescripcion.ForeColor = Color.FromArgb(100, 116, 139);
            this.lblSerialDescripcion.Location = new Point(9, 38);
            this.lblSerialDescripcion.Name = "lblSerialDescripcion";
            this.lblSerialDescripcion.Size = new Size(189, 13);
            this.lblSerialDescripcion.TabIndex = 1;
            this.lblSerialDescripcion.Text = "Ingresá tu código de licencia y activala.";

            // lblSerialTitulo
            this.lblSerialTitulo.AutoSize = true;
            this.lblSerialTitulo.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblSerialTitulo.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblSerialTitulo.Location = new Point(6, 6);
            this.lblSerialTitulo.Name = "lblSerialTitulo";
            this.lblSerialTitulo.Size = new Size(137, 19);
            this.lblSerialTitulo.TabIndex = 0;
            this.lblSerialTitulo.Text = "Activar con código";

            // panelInfoLicencia
            this.panelInfoLicencia.BorderStyle = BorderStyle.FixedSingle;
            this.panelInfoLicencia.Controls.Add(this.lblBadgeEstado);
            this.panelInfoLicencia.Controls.Add(this.lblInfoSerial);
            this.panelInfoLicencia.Controls.Add(this.lblInfoTipo);
            this.panelInfoLicencia.Controls.Add(this.lblInfoActivado);
            this.panelInfoLicencia.Controls.Add(this.lblInfoExpira);
            this.panelInfoLicencia.Controls.Add(this.lblInfoDiasRestantes);
            this.panelInfoLicencia.Location = new Point(12, 96);
            this.panelInfoLicencia.Name = "panelInfoLicencia";
            this.panelInfoLicencia.Size = new Size(496, 150);
            this.panelInfoLicencia.TabIndex = 10;
            this.panelInfoLicencia.Visible = false;

            // lblBadgeEstado
            this.lblBadgeEstado.AutoSize = true;
            this.lblBadgeEstado.BackColor = Color.FromArgb(76, 175, 80);
            this.lblBadgeEstado.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.lblBadgeEstado.ForeColor = Color.White;
            this.lblBadgeEstado.Location = new Point(10, 10);
            this.lblBadgeEstado.Name = "lblBadgeEstado";
            this.lblBadgeEstado.Padding = new Padding(6, 2, 6, 2);
            this.lblBadgeEstado.Size = new Size(60, 19);
            this.lblBadgeEstado.TabIndex = 0;
            this.lblBadgeEstado.Text = "ACTIVA";

            // lblInfoSerial
            this.lblInfoSerial.Font = new Font("Segoe UI", 9F);
            this.lblInfoSerial.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblInfoSerial.Location = new Point(11, 40);
            this.lblInfoSerial.Name = "lblInfoSerial";
            this.lblInfoSerial.Size = new Size(480, 18);
            this.lblInfoSerial.TabIndex = 1;
            this.lblInfoSerial.Text = "Serial: —";

            // lblInfoTipo
            this.lblInfoTipo.Font = new Font("Segoe UI", 9F);
            this.lblInfoTipo.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblInfoTipo.Location = new Point(11, 62);
            this.lblInfoTipo.Name = "lblInfoTipo";
            this.lblInfoTipo.Size = new Size(480, 18);
            this.lblInfoTipo.TabIndex = 2;
            this.lblInfoTipo.Text = "Tipo: —";

            // lblInfoActivado
            this.lblInfoActivado.Font = new Font("Segoe UI", 9F);
            this.lblInfoActivado.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblInfoActivado.Location = new Point(11, 84);
            this.lblInfoActivado.Name = "lblInfoActivado";
            this.lblInfoActivado.Size = new Size(480, 18);
            this.lblInfoActivado.TabIndex = 3;
            this.lblInfoActivado.Text = "Activado: —";

            // lblInfoExpira
            this.lblInfoExpira.Font = new Font("Segoe UI", 9F);
            this.lblInfoExpira.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblInfoExpira.Location = new Point(11, 106);
            this.lblInfoExpira.Name = "lblInfoExpira";
            this.lblInfoExpira.Size = new Size(480, 18);
            this.lblInfoExpira.TabIndex = 4;
            this.lblInfoExpira.Text = "Expira: —";

            // lblInfoDiasRestantes
            this.lblInfoDiasRestantes.Font = new Font("Segoe UI", 9F);
            this.lblInfoDiasRestantes.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblInfoDiasRestantes.Location = new Point(11, 128);
            this.lblInfoDiasRestantes.Name = "lblInfoDiasRestantes";
            this.lblInfoDiasRestantes.Size = new Size(480, 18);
            this.lblInfoDiasRestantes.TabIndex = 5;
            this.lblInfoDiasRestantes.Text = "Días restantes: —";

            // pnlSoporte
            this.pnlSoporte.BackColor = Color.FromArgb(248, 250, 252);
            this.pnlSoporte.BorderStyle = BorderStyle.FixedSingle;
            this.pnlSoporte.Controls.Add(this.lblSoporteWhatsApp);
            this.pnlSoporte.Controls.Add(this.lblSoporteWeb);
            this.pnlSoporte.Controls.Add(this.lblSoporteTitulo);
            this.pnlSoporte.Location = new Point(12, 294);
            this.pnlSoporte.Name = "pnlSoporte";
            this.pnlSoporte.Size = new Size(496, 62);
            this.pnlSoporte.TabIndex = 11;

            // lblSoporteWhatsApp
            this.lblSoporteWhatsApp.AutoSize = true;
            this.lblSoporteWhatsApp.Cursor = Cursors.Hand;
            this.lblSoporteWhatsApp.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.lblSoporteWhatsApp.ForeColor = Color.FromArgb(33, 183, 153);
            this.lblSoporteWhatsApp.Location = new Point(170, 35);
            this.lblSoporteWhatsApp.Name = "lblSoporteWhatsApp";
            this.lblSoporteWhatsApp.Size = new Size(140, 15);
            this.lblSoporteWhatsApp.TabIndex = 1;
            this.lblSoporteWhatsApp.Text = "WhatsApp: 0000 000000";
            this.lblSoporteWhatsApp.Click += new EventHandler(this.LblSoporteWhatsApp_Click);

            // lblSoporteWeb
            this.lblSoporteWeb.AutoSize = true;
            this.lblSoporteWeb.Cursor = Cursors.Hand;
            this.lblSoporteWeb.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.lblSoporteWeb.ForeColor = Color.FromArgb(113, 75, 103);
            this.lblSoporteWeb.Location = new Point(12, 35);
            this.lblSoporteWeb.Name = "lblSoporteWeb";
            this.lblSoporteWeb.Size = new Size(124, 15);
            this.lblSoporteWeb.TabIndex = 0;
            this.lblSoporteWeb.Text = "https://soporte.example";
            this.lblSoporteWeb.Click += new EventHandler(this.LblSoporteWeb_Click);

            // lblSoporteTitulo
            this.lblSoporteTitulo.AutoSize = true;
            this.lblSoporteTitulo.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblSoporteTitulo.ForeColor = Color.FromArgb(30, 41, 59);
            this.lblSoporteTitulo.Location = new Point(6, 6);
            this.lblSoporteTitulo.Name = "lblSoporteTitulo";
            this.lblSoporteTitulo.Size = new Size(56, 19);
            this.lblSoporteTitulo.TabIndex = 0;
            this.lblSoporteTitulo.Text = "Soporte";

            // btnSalir
            this.btnSalir.BackColor = Color.White;
            this.btnSalir.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            this.btnSalir.FlatStyle = FlatStyle.Flat;
            this.btnSalir.Font = new Font("Segoe UI", 9F);
            this.btnSalir.ForeColor = Color.FromArgb(71, 85, 105);
            this.btnSalir.Location = new Point(352, 390);
            this.btnSalir.Name = "btnSalir";
            this.btnSalir.Size = new Size(75, 28);
            this.btnSalir.TabIndex = 12;
            this.btnSalir.Text = "Salir";
            this.btnSalir.UseVisualStyleBackColor = true;
            this.btnSalir.Click += new EventHandler(this.BtnSalir_Click);

            // btnContinuar
            this.btnContinuar.BackColor = Color.FromArgb(113, 75, 103);
            this.btnContinuar.FlatAppearance.BorderSize = 0;
            this.btnContinuar.FlatStyle = FlatStyle.Flat;
            this.btnContinuar.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.btnContinuar.ForeColor = Color.White;
            this.btnContinuar.Location = new Point(433, 390);
            this.btnContinuar.Name = "btnContinuar";
            this.btnContinuar.Size = new Size(75, 28);
            this.btnContinuar.TabIndex = 13;
            this.btnContinuar.Text = "Continuar";
            this.btnContinuar.UseVisualStyleBackColor = false;
            this.btnContinuar.Click += new EventHandler(this.BtnContinuar_Click);

            
            this.lblMachineIdTitulo = new Label();
            this.lblMachineIdValor = new Label();
            this.btnCopiarMachineId = new Button();

            // lblMachineIdTitulo
            this.lblMachineIdTitulo.AutoSize = true;
            this.lblMachineIdTitulo.Font = new Font("Segoe UI", 7F);
            this.lblMachineIdTitulo.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblMachineIdTitulo.Location = new Point(12, 365);
            this.lblMachineIdTitulo.Name = "lblMachineIdTitulo";
            this.lblMachineIdTitulo.Size = new Size(60, 12);
            this.lblMachineIdTitulo.TabIndex = 14;
            this.lblMachineIdTitulo.Text = "Machine ID:";

            // lblMachineIdValor
            this.lblMachineIdValor.AutoSize = true;
            this.lblMachineIdValor.Font = new Font("Consolas", 7F);
            this.lblMachineIdValor.ForeColor = Color.FromArgb(120, 120, 120);
            this.lblMachineIdValor.Location = new Point(70, 365);
            this.lblMachineIdValor.Name = "lblMachineIdValor";
            this.lblMachineIdValor.Size = new Size(200, 12);
            this.lblMachineIdValor.TabIndex = 15;
            this.lblMachineIdValor.Text = "---";

            // btnCopiarMachineId
            this.btnCopiarMachineId.FlatStyle = FlatStyle.Flat;
            this.btnCopiarMachineId.FlatAppearance.BorderSize = 0;
            this.btnCopiarMachineId.Font = new Font("Segoe UI", 7F);
            this.btnCopiarMachineId.ForeColor = Color.FromArgb(113, 75, 103);
            this.btnCopiarMachineId.Location = new Point(275, 362);
            this.btnCopiarMachineId.Name = "btnCopiarMachineId";
            this.btnCopiarMachineId.Size = new Size(50, 18);
            this.btnCopiarMachineId.TabIndex = 16;
            this.btnCopiarMachineId.Text = "📋 Copiar";
            this.btnCopiarMachineId.TextAlign = ContentAlignment.MiddleLeft;
            this.btnCopiarMachineId.UseVisualStyleBackColor = true;
            this.btnCopiarMachineId.Click += new EventHandler(this.BtnCopiarMachineId_Click);

// LicenseDialog
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(240, 242, 245);
            this.CancelButton = this.btnSalir;
            this.ClientSize = new Size(520, 430);
            this.Controls.Add(this.pnlSoporte);
            this.Controls.Add(this.lblMachineIdTitulo);
            this.Controls.Add(this.lblMachineIdValor);
            this.Controls.Add(this.btnCopiarMachineId);
            this.Controls.Add(this.panelInfoLicencia);
            this.Controls.Add(this.pnlSerial);
            this.Controls.Add(this.pnlDemo);
            this.Controls.Add(this.panelEstado);
            this.Controls.Add(this.lblTitulo);
            this.Controls.Add(this.btnContinuar);
            this.Controls.Add(this.btnSalir);
            this.Font = new Font("Segoe UI", 9F);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Estado de la licencia - XML a Excel";

            this.panelEstado.ResumeLayout(false);
            this.pnlDemo.ResumeLayout(false);
            this.pnlDemo.PerformLayout();
            this.pnlSerial.ResumeLayout(false);
            this.pnlSerial.PerformLayout();
            this.panelInfoLicencia.ResumeLayout(false);
            this.panelInfoLicencia.PerformLayout();
            this.pnlSoporte.ResumeLayout(false);
            this.pnlSoporte.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
