/*
 * Draws random time intervals from a chosen distribution and raises Trigger when the timer built
 * from one of them ticks. A constructor passes a distribution name and parameters to
 * InizializzaDistribuzione. That method stores the type code and parameters in fields and writes
 * them into the two text boxes, so InitializeComponent must have run first. Editing either box
 * later re-runs the same setup with the parsed values. CampionaDistrib draws one sample from the
 * stored parameters, and StartTimer turns a sample in seconds into the timer interval in
 * milliseconds; ticks then raise Trigger until StopTimer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace lanteto.SimulationObjects {
    public class frmEventDistribution : System.Windows.Forms.Form
        {
        public event EventHandler Trigger;
        Random rnd = new Random();
        /// <summary>
        /// Distribution code: 0 none, 1 uniform, 2 Gaussian, 3 exponential; CampionaDistrib and
        /// DistributionType both switch on it.
        /// </summary>
        short  TipoDistr = 0;
        double ValorMedioDistr = 0;
        double ScartoDistr = 0;
        /// <summary>
        /// Lower and upper bounds, read only by the uniform case.
        /// </summary>
        double A	= 0;
        double B	= 0;
	    private System.Windows.Forms.TextBox txtScartoDistribuzione;
	    private System.Windows.Forms.ToolTip ToolTip1;
	    private System.Windows.Forms.TextBox txtValorMedioDistribuzione;
	    private System.Windows.Forms.Label lblDistribuzione;
        private System.Windows.Forms.Timer tmrDistribuzione;
	    private System.Windows.Forms.Label lblScarto;
	    private System.Windows.Forms.Label lblValorMedio;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Stays true while a constructor fills the text boxes, so the TextChanged handlers don't
        /// re-run the setup on values the setup itself is writing.
        /// </summary>
        private bool isInitializing = true;

        public frmEventDistribution(string Name, string Distribution, double Mean)
            {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.Text = Name;
            this.Name = "frm" + Name;
            // With a uniform distribution this zero becomes the upper bound B, not a deviation.
            InizializzaDistribuzione (Distribution, Mean, 0); //Assegno mean e 0 come scarto
            isInitializing = false;
        }
        public frmEventDistribution(string Name, string Distribution, double Mean, double StdDeviation)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.Text = Name;
            this.Name = "frm" + Name;
            InizializzaDistribuzione (Distribution, Mean, StdDeviation);
            isInitializing = false;
        }
        protected override void Dispose( bool disposing )
            {
            if( disposing )
                {
                if(components != null)
                    {
                    components.Dispose();
                    }
                }
            base.Dispose( disposing );
            }
#region Windows Form Designer generated code
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEventDistribution));
            this.txtScartoDistribuzione = new System.Windows.Forms.TextBox();
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.txtValorMedioDistribuzione = new System.Windows.Forms.TextBox();
            this.lblDistribuzione = new System.Windows.Forms.Label();
            this.tmrDistribuzione = new System.Windows.Forms.Timer(this.components);
            this.lblScarto = new System.Windows.Forms.Label();
            this.lblValorMedio = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtScartoDistribuzione
            // 
            this.txtScartoDistribuzione.AcceptsReturn = true;
            this.txtScartoDistribuzione.BackColor = System.Drawing.SystemColors.Window;
            this.txtScartoDistribuzione.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.txtScartoDistribuzione.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtScartoDistribuzione.Location = new System.Drawing.Point(96, 56);
            this.txtScartoDistribuzione.MaxLength = 0;
            this.txtScartoDistribuzione.Name = "txtScartoDistribuzione";
            this.txtScartoDistribuzione.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtScartoDistribuzione.Size = new System.Drawing.Size(33, 20);
            this.txtScartoDistribuzione.TabIndex = 8;
            this.txtScartoDistribuzione.TextChanged += new System.EventHandler(this.txtScartoDistribuzione_TextChanged);
            // 
            // txtValorMedioDistribuzione
            // 
            this.txtValorMedioDistribuzione.AcceptsReturn = true;
            this.txtValorMedioDistribuzione.BackColor = System.Drawing.SystemColors.Window;
            this.txtValorMedioDistribuzione.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.txtValorMedioDistribuzione.ForeColor = System.Drawing.SystemColors.WindowText;
            this.txtValorMedioDistribuzione.Location = new System.Drawing.Point(96, 32);
            this.txtValorMedioDistribuzione.MaxLength = 0;
            this.txtValorMedioDistribuzione.Name = "txtValorMedioDistribuzione";
            this.txtValorMedioDistribuzione.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.txtValorMedioDistribuzione.Size = new System.Drawing.Size(33, 20);
            this.txtValorMedioDistribuzione.TabIndex = 6;
            this.txtValorMedioDistribuzione.TextChanged += new System.EventHandler(this.txtValorMedioDistribuzione_TextChanged);
            // 
            // lblDistribuzione
            // 
            this.lblDistribuzione.BackColor = System.Drawing.SystemColors.Control;
            this.lblDistribuzione.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblDistribuzione.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblDistribuzione.Location = new System.Drawing.Point(8, 8);
            this.lblDistribuzione.Name = "lblDistribuzione";
            this.lblDistribuzione.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblDistribuzione.Size = new System.Drawing.Size(120, 17);
            this.lblDistribuzione.TabIndex = 9;
            this.lblDistribuzione.Text = "lblDistribuzione";
            // 
            // tmrDistribuzione
            // 
            this.tmrDistribuzione.Interval = 1;
            this.tmrDistribuzione.Tick += new System.EventHandler(this.tmrDistribuzione_Tick);
            // 
            // lblScarto
            // 
            this.lblScarto.BackColor = System.Drawing.SystemColors.Control;
            this.lblScarto.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblScarto.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblScarto.Location = new System.Drawing.Point(8, 56);
            this.lblScarto.Name = "lblScarto";
            this.lblScarto.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblScarto.Size = new System.Drawing.Size(88, 17);
            this.lblScarto.TabIndex = 7;
            this.lblScarto.Text = "lblScarto";
            // 
            // lblValorMedio
            // 
            this.lblValorMedio.BackColor = System.Drawing.SystemColors.Control;
            this.lblValorMedio.Cursor = System.Windows.Forms.Cursors.Default;
            this.lblValorMedio.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblValorMedio.Location = new System.Drawing.Point(8, 32);
            this.lblValorMedio.Name = "lblValorMedio";
            this.lblValorMedio.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblValorMedio.Size = new System.Drawing.Size(88, 17);
            this.lblValorMedio.TabIndex = 5;
            this.lblValorMedio.Text = "lblValorMedio";
            // 
            // frmEventDistribution
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(136, 77);
            this.ControlBox = false;
            this.Controls.Add(this.lblDistribuzione);
            this.Controls.Add(this.lblScarto);
            this.Controls.Add(this.lblValorMedio);
            this.Controls.Add(this.txtScartoDistribuzione);
            this.Controls.Add(this.txtValorMedioDistribuzione);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmEventDistribution";
            this.Text = "frmEventDistribution";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
#endregion

        private void tmrDistribuzione_Tick(object sender, System.EventArgs e)
            {
            // Raised on every tick; the interval stays the one drawn in StartTimer, so all ticks
            // share one sampled duration until StartTimer is called again.
            Trigger(this, EventArgs.Empty);
            }

        /// <summary>
        /// The text box handlers pass this name back to InizializzaDistribuzione, which reads only
        /// its first letter, so these names must start with U, G, E and N.
        /// </summary>
        public string DistributionType
            {
            get
                {
                switch(TipoDistr)
                {
                    case 0:
                        return("No distribution");
                    case 1:
                        return("Uniform");
                    case 2:
                        return("Gaussian");
                    case 3:
                        return("Exponential");
                    default:
                        return("Error in distribution code");
                }
                }
            }
        public double Mean
            {
            get
                {
                return ValorMedioDistr;
                }
            }
        public double Deviation
            {
            get
                {
                return ScartoDistr;
                }
            }
        public void StartTimer()
        {
            int LocalInt;

            // Seconds to milliseconds, then clamped: a 1.386 s sample gives 1386 ms, anything
            // above 65.535 s becomes 65535, and a zero or negative result, including the -1
            // returned with no distribution, becomes 5 ms.
            LocalInt = (int)(Durata() * 1000);
            if (LocalInt > 65535)
            {
                LocalInt = 65535;
            }
            if (LocalInt <= 0)
            {
                LocalInt = 5;
            }
            tmrDistribuzione.Interval = LocalInt;
            tmrDistribuzione.Enabled = true;
            tmrDistribuzione.Start();
        }
        public void StopTimer()
        {
            tmrDistribuzione.Stop();
        }
        public double Durata()
            {
            return(CampionaDistrib());
            }
        public double CampionaDistrib()
            {
            double SommaUniforme;
            short  Ciclo;

            switch (TipoDistr)
                {
                case 1:	//Uniforme
                    // Scales a value in [0,1) onto [A,B); with A=2 and B=8 a draw of 0.5 gives 5.
                    return(rnd.NextDouble() * (B - A) + A);
                case 2: //Gaussiana
                    SommaUniforme = 0;
                    // Twelve uniform values sum to mean 6 and variance 1, so subtracting 6 gives
                    // an approximately standard normal value, which is then scaled by the
                    // deviation and shifted by the mean.
                    for(Ciclo = 1; Ciclo <= 12; Ciclo++)
                        SommaUniforme = SommaUniforme + rnd.NextDouble();
                    return(ValorMedioDistr + ScartoDistr * (SommaUniforme - 6));
                case 3:	//Esponenziale
                    // Inverse-transform sampling: NextDouble is below 1, so 1 - U lies in (0,1]
                    // and the logarithm is finite; with mean 2 and U=0.5 the result is about
                    // 1.386.
                    return(-ValorMedioDistr* Math.Log(1 - rnd.NextDouble()));
                default:
                    //nessuna distribuzione
                    return(-1);
                }
            }

        private void txtValorMedioDistribuzione_TextChanged(object sender, System.EventArgs e)
        {
            // Re-runs the setup with the edited mean; if a box fails to convert, the exception is
            // caught and this box is reset to the stored mean.
            if (!isInitializing)
            {
                try
                {
                    if (txtValorMedioDistribuzione.Text.Trim() != "")
                        InizializzaDistribuzione(this.DistributionType, Convert.ToDouble(txtValorMedioDistribuzione.Text), Convert.ToDouble(txtScartoDistribuzione.Text));
                    else
                        InizializzaDistribuzione(this.DistributionType, Convert.ToDouble(txtValorMedioDistribuzione.Text), 0.0);
                }
                catch
                {
                    txtValorMedioDistribuzione.Text = ValorMedioDistr.ToString();
                }
            }
        }

        private void txtScartoDistribuzione_TextChanged(object sender, System.EventArgs e)
        {
            // Same as the mean handler, but a failed conversion resets this box to the stored
            // deviation.
            if (!isInitializing)
            {
                try
                {
                    if (txtScartoDistribuzione.Text.Trim() != "")
                        InizializzaDistribuzione(this.DistributionType, Convert.ToDouble(txtValorMedioDistribuzione.Text), Convert.ToDouble(txtScartoDistribuzione.Text));
                    else
                        InizializzaDistribuzione(this.DistributionType, Convert.ToDouble(txtValorMedioDistribuzione.Text), 0.0);
                }
                catch
                {
                    txtScartoDistribuzione.Text = ScartoDistr.ToString();
                }
            }
        }
        /// <summary>
        /// Tipo must be non-empty, since its first character selects the case; an unmatched letter
        /// leaves every field unchanged but still shows Tipo in the label.
        /// </summary>
        private void InizializzaDistribuzione(string Tipo, double Param1, double Param2)
        {
            switch(Tipo.Substring(0,1).ToUpper())
                {
                case "U":
                    TipoDistr = 1;
                    // The two parameters are the bounds, and mean and deviation are derived from
                    // them: A=2, B=8 gives mean 5 and deviation 6/√12 ≈ 1.732.
                    A = Param1;
                    B = Param2;
                    ValorMedioDistr = (A + B) / 2;
                    ScartoDistr = (B - A) / Math.Sqrt(12); 
                    lblValorMedio.Text = "Valore inf.";
                    lblScarto.Text = "Valore sup.";
                    txtValorMedioDistribuzione.Text = A.ToString();
                    txtScartoDistribuzione.Text = B.ToString();
                    break;
                case "G":
                    TipoDistr = 2;
                    ValorMedioDistr = Param1;
                    ScartoDistr = Param2;
                    lblValorMedio.Text = "Valor medio";
                    lblScarto.Text = "Scarto tipo";
                    txtValorMedioDistribuzione.Text = Param1.ToString();
                    txtScartoDistribuzione.Text = Param2.ToString();
                    break;
                case "E":
                    TipoDistr = 3;
                    ValorMedioDistr = Param1;
                    // An exponential distribution's standard deviation equals its mean, so the
                    // second parameter is ignored here.
                    ScartoDistr = ValorMedioDistr;
                    lblValorMedio.Text = "T.medio eventi";
                    lblScarto.Text = "Scarto tipo";
                    txtValorMedioDistribuzione.Text = ValorMedioDistr.ToString();
                    txtScartoDistribuzione.Text = ValorMedioDistr.ToString();
                    break;
                case "N":
                    TipoDistr = 0;
                    ValorMedioDistr = 0;
                    ScartoDistr = 0;
                    lblValorMedio.Text = "";
                    lblScarto.Text = "";
                    txtValorMedioDistribuzione.Text = "";
                    txtScartoDistribuzione.Text = "";
                    break;
                }
                lblDistribuzione.Text = Tipo;
        }
    }
}
