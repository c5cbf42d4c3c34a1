/*
 * Simulates a shuttle moving back and forth along a track, with a limit sensor near each end, and
 * shows its position in a small window. The position is not advanced by a timer: each read of the
 * Position getter adds the time since the previous read multiplied by the current speed. It then
 * recomputes the sensor outputs and raises NotifyLimit or NotifyOut when the shuttle leaves the
 * sensor band or the track. AdvanceStatus takes the motion commands: it brings the position up to
 * date, then starts, reverses or stops the shuttle from the forward and backward flags. When a
 * move starts, limitTimer is set to the expected arrival time at the sensor ahead, and its tick
 * keeps updating the position until that sensor reads true.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace lanteto.SimulationObjects
{
	public class frmShuttle : System.Windows.Forms.Form
	{
        public event EventHandler NotifyOut;
        public event EventHandler NotifyLimit;
        public event EventHandler NotifyAbort;

        /// <summary>
        /// Track length; valid positions run from 0 to this value.
        /// </summary>
        float pLenght;
        float pForwardSpeed;
        float pBackwardSpeed;
        float pSpeedVariability;
        float pCurrentPosition;
        float pInfPosition;
        float pSupPosition;
        bool pInfValue;
        bool pSupValue;
        string pFileName;
        /// <summary>
        /// TickCount of the last position update; the Position getter measures elapsed time from
        /// it.
        /// </summary>
        int pLastTime;
        /// <summary>
        /// Motion state read by AdvanceStatus: 0 stopped, 1 forward, 3 backward; 2 and 4 are
        /// accepted but ignore every command.
        /// </summary>
        short pStatus;
        /// <summary>
        /// 0 for proximity sensors, 1 for level sensors; ControlliFinecorsa computes the outputs
        /// differently for each.
        /// </summary>
        short pTypeOfSensors;
        int pLEDupdateTime;
	private System.Windows.Forms.Label txtValue;
        Random rnd = new Random();
	private System.Windows.Forms.Timer limitTimer;
        /// <summary>
        /// Latch so NotifyLimit fires once per exit from the band between the sensors.
        /// </summary>
        bool  èDentro = true;
        /// <summary>
        /// Latch so NotifyOut fires once per exit from the range 0 to length.
        /// </summary>
        bool  èFuori = false;
        private System.Windows.Forms.Timer UpdateTimer;
        bool mustLog;
        bool NotificaErrori;
        Control PromptControl;
        /// <summary>
        /// Expected seconds until the sensor ahead is reached, computed when a move starts.
        /// </summary>
        float pLimitTime;
        /// <summary>
        /// Signed speed in units per second: positive forward, negative backward, 0 when stopped.
        /// </summary>
        float pCurrSpeed;
        private System.ComponentModel.IContainer components;

        public frmShuttle() {
            InitializeComponent();
            AssegnaDefault();
        }

        protected override void Dispose( bool disposing ) {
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
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmShuttle));
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.txtValue = new System.Windows.Forms.Label();
            this.limitTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // txtValue
            // 
            this.txtValue.BackColor = System.Drawing.Color.Black;
            this.txtValue.Location = new System.Drawing.Point(0, 0);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(168, 64);
            this.txtValue.TabIndex = 0;
            this.txtValue.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // limitTimer
            // 
            this.limitTimer.Enabled = true;
            this.limitTimer.Tick += new System.EventHandler(this.limitTimer_Tick);
            // 
            // frmShuttle
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(30, 55);
            this.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ClientSize = new System.Drawing.Size(160, 61);
            this.Controls.Add(this.txtValue);
            this.Font = new System.Drawing.Font("Courier New", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.ForeColor = System.Drawing.Color.Lime;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmShuttle";
            this.Text = "frmShuttle";
            this.ResumeLayout(false);
        }
		#endregion
            private void AssegnaDefault()
            {
              pLenght = 100;
              pForwardSpeed = 10;
              pBackwardSpeed = 10;
              pSpeedVariability = 1;
              pCurrentPosition = 0;
              pInfPosition = 5;
              pSupPosition = 95;
              pFileName = "";
              pLastTime = System.Environment.TickCount;
              pStatus = 0; // fermo
              pTypeOfSensors = 0; // proximity
              pLEDupdateTime = 0;
              pCurrSpeed = 0;
              mustLog = false;
              NotificaErrori = true;
              // With zero speed this read moves nothing but computes the initial sensor outputs.
              Position = Position;
          	}
            public void AdvanceStatus(bool MoveShuttleForward, bool MoveShuttleBackward)
            {
                // Integrates the motion up to now at the old speed before a command changes it;
                // without this the elapsed time would be multiplied by the new speed.
                Position = Position;
                bool nè;
                // True when neither direction is requested, which stops a moving shuttle.
                nè       = !(MoveShuttleForward | MoveShuttleBackward);
                switch (pStatus) {
                    // From standstill, both flags true start forward and then backward, so the
                    // shuttle ends up moving backward.
                    case 0:
                        if((MoveShuttleForward)) StartForward();
                        if((MoveShuttleBackward)) StartBackwards();
                        break;
                    // Another forward request while moving forward keeps the current speed, so no
                    // new random speed is drawn.
                    case 1:
                        if((nè)) StopShuttle();
                        if((MoveShuttleBackward)) StartBackwards();
                        break;
                    case 2: 
                        break;
                    case 3:
                        if((nè)) StopShuttle();
                        if((MoveShuttleForward)) StartForward();
                        break;
                    case 4:
                        break;
                }
            Application.DoEvents();
                ControlliFinecorsa();
            }
            private void ControlliFinecorsa()  // check the limit sensors
            {
                switch (pTypeOfSensors) {
                    // Proximity sensors are on only at or beyond their position: with the defaults
                    // 5 and 95, position 50 turns both off and position 3 turns only the lower one
                    // on.
                    case 0:	// proximity sensors
                        pInfValue = false;
                        pSupValue = false;
                        if(pCurrentPosition <= pInfPosition) pInfValue = true;
                        if(pCurrentPosition >= pSupPosition)    pSupValue = true;
                        break;
                    // Level sensors stay on once passed: at 50 the lower reads true and the upper
                    // false, at 97 both are true, at 3 both are false.
                    case 1: // level sensors
                        if(pCurrentPosition <= pInfPosition)
                        {
                            pInfValue = false;
                            pSupValue = false;
                        }
                        else
                            if (pCurrentPosition < pSupPosition)
                            {
                                pInfValue = true;
                                pSupValue = false;
                            }
                            else //(pCurrentPosition >= SupPosition)
                            {
                                pInfValue = true;
                                pSupValue = true;
                            }
                        break;
                }
                //Exit sensors
                if ((èDentro & (pCurrentPosition < pInfPosition | pCurrentPosition > pSupPosition))) {
                  if((NotifyLimit!=null))
                  {
                    NotifyLimit(null, System.EventArgs.Empty);
                    if (mustLog) this.LogText(this.Text + " fine corsa");
                    limitTimer.Stop();	// sospende il finecorsa, non essendo previsto che con lo shuttle fermo potesse arrivare un segnale
                  }
                    èDentro = false;
                }
               //fuori campo
               if ((!èFuori & (pCurrentPosition < 0 | pCurrentPosition > pLenght)))
                  {
                  if((NotifyOut!=null))
                  {
                    NotifyOut(null, System.EventArgs.Empty);
                      if (mustLog) this.LogText(this.Text + " ERRORE: fuori campo (" + pCurrentPosition + ")");
                    }
                    èFuori = true;
                }
                // Being strictly between the sensors re-arms both notifications.
                if ((pCurrentPosition > pInfPosition & pCurrentPosition < pSupPosition)) {
                    èDentro = true;
                    èFuori = false;
                }
            }
            public float BackwardSpeed{
                set{pBackwardSpeed = value;}
            }
            public float IniPercentPos{
                set{
                    // Uses the current length, so Lenght must be set first: 50 on a length of 100
                    // gives position 50.
                    pCurrentPosition = value / 100 * pLenght;
                    ControlliFinecorsa();
                }
            }
            public float ForwardSpeed{
                set{pForwardSpeed = value;}
            }
            public float SpeedVariability{
                set{
                    pSpeedVariability = value;
                }
            }
            public float Lenght{
                set{pLenght = value;}
                get{return pLenght;}
            }
            public int DisplayUpdateTime {
                get {return pLEDupdateTime;}
                set {
                    // Zero disables the display refresh and keeps the previous interval value.
                    if(value!=0)
                    {
                        pLEDupdateTime  = value;
                        UpdateTimer.Interval = value;
                        UpdateTimer.Enabled = true;
                    }else
                        UpdateTimer.Enabled = false;
                    }
                }
            private void LogText(string St)
            {
                // Callers check mustLog first, since PromptControl stays unset until
                // AssignLogControl is used.
                PromptControl.Text = PromptControl.Text  + St + "\r\n";
            }
            public float Position{
                set{
                    pCurrentPosition = value;
                }
                get{
                    int  CurrentTime;
                    CurrentTime = System.Environment.TickCount;
                    // At speed 10, 250 ms after the last read, the position advances by 2.5.
                    pCurrentPosition = pCurrentPosition + (CurrentTime - pLastTime) / 1000f * pCurrSpeed;
                    if(pCurrentPosition > pLenght | pCurrentPosition < 0)
                    {
                        if (NotificaErrori) 
                        {
                            // Shown only while NotificaErrori is set: Abort raises NotifyAbort,
                            // Retry clamps the position back onto the track, Ignore turns further
                            // dialogs off.
                            switch (MessageBox.Show("ERRORE: " + Text + " è uscito fuori dal campo di funzionamento (valore " + pCurrentPosition + ")",
                                "Errore", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Exclamation)) {
                                case DialogResult.Abort:
                                     if((NotifyAbort!=null))NotifyAbort(null, System.EventArgs.Empty);
                                     break;
	                            case DialogResult.Retry:
	                                if (pCurrentPosition > pLenght) pCurrentPosition = pLenght;
	                                if (pCurrentPosition < 0) pCurrentPosition = 0;
	                                break;
	                            case DialogResult.Ignore:
	                                NotificaErrori = false;
	                                if (mustLog) this.LogText("Errori ignorati");
	                                break;
	                        }
	                    }
                    }
                    // Set to the time read before any dialog, so the time a dialog stays open is
                    // added on the next read.
                    pLastTime = CurrentTime;
                    ControlliFinecorsa();
                    return pCurrentPosition;
                }
            }
            public string SensorType{
                set{
                    switch (value.ToUpper()) {
                        case	"PROXIMITY":
                            pTypeOfSensors = 0;
                            break;
                        case	"LEVEL":
                            pTypeOfSensors = 1;
                            break;
                    }
                }
                get{
                    switch (pTypeOfSensors) {
                        case	0:
                            return	"proximity";
                        case	1:
                            return	"level";
                        default:
                            return	"error";
                    }
                }
            }
            public float PosInfSensor{
                set{pInfPosition = value;}
                get{return pInfPosition;}
            }
            public float PosSupSensor{
                set{pSupPosition = value;}
                get{return pSupPosition;}
            }
            public bool InfSensorValue{
                get{return pInfValue;}
            }
            public bool SupSensorValue{
                get{return pSupValue;}
            }
            /// <summary>
            /// Reads and writes the stored position directly, without advancing it by elapsed time
            /// or updating the sensors.
            /// </summary>
            public float PercentPosition{
                set{
                    pCurrentPosition = value / 100 * pLenght;
                }
                get{
                    return pCurrentPosition / pLenght * 100;
                }
            }
            public bool ErrorNotification{
                set{
                    NotificaErrori = value;
                }
                get{
                    return NotificaErrori;
                }
            }
            public Control AssignLogControl{
                set{
                    PromptControl = value;
                    mustLog = true;
                }
            }
            //**********************************
            //INIZIO GESTIONE MOVIMENTI       **
            //**********************************
            
            private void StartForward()
            {
                int LocalTimeInt;

                pStatus = 1;
                // Draws a speed near the nominal one, spread by SpeedVariability percent.
                pCurrSpeed = RandomDelta(pForwardSpeed,pSpeedVariability);

                //LImitTime è il tempo fra 2 eventi di fine corsa
                pLimitTime = (pSupPosition - pCurrentPosition) / pCurrSpeed;
                // From 0 to the sensor at 95 at speed 10 this gives 9500 ms; if the shuttle is
                // already at or past the sensor the value is not positive and limitTimer is not
                // restarted.
                LocalTimeInt = (int)(pLimitTime*1000);
                if (LocalTimeInt > 0)
                {
                    limitTimer.Stop();
                    limitTimer.Interval = LocalTimeInt;
                    limitTimer.Start();
                    limitTimer.Enabled = true;
                }
                ControlliFinecorsa();
                if (mustLog) LogText(this.Text + " avanti");
            }
            private void StartBackwards()
            {
                int LocalTimeInt;

                pStatus = 3;
                pCurrSpeed = RandomDelta(-pBackwardSpeed, pSpeedVariability);
                // Above the lower sensor both distance and speed are negative, so the time is
                // positive: from 95 to 5 at speed -10 it is 9 s.
                pLimitTime = (pInfPosition - pCurrentPosition) / pCurrSpeed;
                LocalTimeInt = (int)(pLimitTime * 1000);
                if (LocalTimeInt > 0)
                {
                    limitTimer.Stop();
                    limitTimer.Interval = LocalTimeInt;
                    limitTimer.Start();
                    limitTimer.Enabled = true;
                }
                if (mustLog) LogText(this.Text + " indietro");
            }
            private void StopShuttle()
            {
                pStatus = 0;
                // Zero speed freezes the position on later reads.
                pCurrSpeed = 0;
                limitTimer.Stop();
                if (mustLog) LogText(this.Text + " fermo");
            }
            private void UpdateTimer_Tick(object sender, System.EventArgs e)
            {
                // Shows the stored position, which changes only when Position is read elsewhere.
                txtValue.Text = pCurrentPosition.ToString("0.00");
                Application.DoEvents();
            }
            //Dà un valore attorno a Value, con -/+ PercentSpan/2 di variabilità (flat)
            private float RandomDelta(float Value, float PercentSpan)
            {
            float SpanValue;

                // Value 10 with 1 percent gives a span of 0.1 and a result in [9.95, 10.05); a
                // negative Value gives a negative span and the same spread around it.
                SpanValue = Value * PercentSpan / 100;
                return (float)(Value + (rnd.NextDouble() * SpanValue - SpanValue / 2));
            }
            private void limitTimer_Tick(object sender, System.EventArgs ee)
            {
                limitTimer.Stop();
                // Keeps reading Position while moving toward a sensor that is still off; each read
                // updates the sensors. DoEvents lets other events run, and a stop command zeroes
                // the speed, which ends the loop. With zero speed, as on the form's first tick,
                // the loop does not run.
                while (pCurrSpeed < 0 & pInfValue == false | pCurrSpeed > 0 & pSupValue == false)
                    // sospeso il controllo sui finecorsa perchè anche se fossero arrivati potrebbero farlo in successione così veloce da non avere il tempo per fermarlo
                {
                Position = Position;
                System.Windows.Forms.Application.DoEvents();                
                }
            } 
	}
}
