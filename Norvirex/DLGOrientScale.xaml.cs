/*
 * Drives a tool window that sends rotate, move and size changes to its MainWindow owner, in a mode
 * picked by radio buttons: three knobs for rotation, two sliders for translation, or one slider
 * for scale. Drag handlers turn pixel movement into small steps, keep running totals in the m_
 * fields and pass only each step to the owner. The Apply button instead sends the difference
 * between typed values and those totals. UpdateKnobs rebuilds the visible controls from the
 * totals, and a 250 ms timer refreshes the text boxes during drags. Closing only hides the window
 * unless Close is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections;
using System.ComponentModel;

namespace Norvirex
{
	/// <summary>
	/// Interaction logic for DLGOrientScale.xaml
	/// </summary>
    public partial class DLGOrientScale : Window
    {
        /// <summary>
        /// Copies the first three entries, so the array passed in needs at least three; a shorter
        /// one throws. The X and Y values become divisors in the translation conversions, so they
        /// must be nonzero before translate mode is used; a zero makes the double division give
        /// infinity rather than throw.
        /// </summary>
        public void SetExtents(float[] platformExtents)
        {
            PlatformExtents[0] = platformExtents[0];
            PlatformExtents[1] = platformExtents[1];
            PlatformExtents[2] = platformExtents[2];
        }

        /// <summary>
        /// Read only by UpdateKnobs to choose between millimetre and inch captions on the translate
        /// unit labels, so a change shows at the next UpdateKnobs.
        /// </summary>
        public Units DefaultUnits
        {
            get { return m_DefaultUnits; }
            set { m_DefaultUnits = value; }
        }

        /// <summary>
        /// The setter stores the angle without wrapping it to 360, redraws every dial through
        /// UpdateKnobs and, in rotate mode, writes the value with one decimal. It does not call the
        /// owner, so only the dialog's display changes.
        /// </summary>
        public double AngleX
        {
            get { return m_AngleX; }
            set
            {
                m_AngleX = value;
                UpdateKnobs();
                if ((bool)rdBtnRotate.IsChecked)
                    TxtBxXVal.Text = AngleX.ToString("F1");
            }
        }

        /// <summary>
        /// Same pattern as AngleX, for the Y dial and Y text box.
        /// </summary>
        public double AngleY
        {
            get { return m_AngleY; }
            set
            {
                m_AngleY = value;
                UpdateKnobs();
                if ((bool)rdBtnRotate.IsChecked)
                {
                    TxtBxYVal.Text = AngleY.ToString("F1");
                }
            }
        }

        /// <summary>
        /// Same pattern as AngleX, for the Z dial and Z text box.
        /// </summary>
        public double AngleZ
        {
            get { return m_AngleZ; }
            set
            {
                m_AngleZ = value;
                UpdateKnobs();
                if ((bool)rdBtnRotate.IsChecked)
                {
                    TxtBxZVal.Text = AngleZ.ToString("F1");
                }
            }
        }

        /// <summary>
        /// The getter converts the slider offset in pixels to model units. It is negated because a
        /// thumb moved up has a negative offset, and scaled so the 125 pixel half travel equals
        /// half the extent. Example with extent 200: offset -125 gives 125 × 200 / 250 = 100. The
        /// setter applies the inverse, so 100 gives back -125; it only updates the display and does
        /// not move anything in the owner.
        /// </summary>
        public double TranslationX
        {
            get 
            {
                return (-m_TransltX * (PlatformExtents[0] / m_SliderRange));
            }
            set
            {
                m_TransltX = (-(m_SliderRange / PlatformExtents[0]) * value);
                UpdateKnobs();
                if ((bool)rdBtnTranslate.IsChecked)
                {
                    TxtBxXVal.Text = TranslationX.ToString("F1");
                }
            }
        }
        /// <summary>
        /// Same conversion as TranslationX, using the Y extent PlatformExtents[1].
        /// </summary>
        public double TranslationY
        {
            get 
            {
                return (-m_TransltY) * (PlatformExtents[1] / m_SliderRange);
            }
            set
            {
                m_TransltY = (-(m_SliderRange / PlatformExtents[1]) * value);
                UpdateKnobs();
                if ((bool)rdBtnTranslate.IsChecked)
                {
                    TxtBxYVal.Text = TranslationY.ToString("F1");
                }
            }
        }

        /// <summary>
        /// Maps the slider offset m_Scale to a percentage. The getter is 100 - 0.8 × m_Scale and
        /// the setter is 125 - 1.25 × value, exact inverses, so offset 0 is 100 %, -125 is 200 %
        /// and +125 is 0 %. The setter also makes the new value the base m_ScalePrev, so the next
        /// drag or Apply sends a ratio relative to it; the owner is not told of the set value
        /// itself.
        /// </summary>
        public double Scale
        {
             get { return (((-m_Scale * 250.0 * (1.0 / 312.5)) + m_ScaleRange)); }
            set
            {
                m_Scale = (-((value*250.0*(1.0/200.0)) - 125.0));
                m_ScalePrev = Scale;
                UpdateKnobs();
                if ((bool)rdBtnScale.IsChecked)
                {
                    TxtBxYVal.Text = Scale.ToString("F1");
                }
            }
        }

        #region DIALOG
        /// <summary>
        /// The Tick handler is wired once and the 250 ms interval set here; the timer stays stopped
        /// until a drag handler starts it.
        /// </summary>
        public DLGOrientScale()
        {
            InitializeComponent();
            m_dispatcherTimer.Tick += new EventHandler(m_dispatcherTimer_Tick);
            m_dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
        }

		/// <summary>
		/// Rewrites the text boxes the current mode shows from the running totals. The drag
		/// handlers never write the text themselves, so this is what keeps the boxes current while
		/// a drag goes on.
		/// </summary>
		private void m_dispatcherTimer_Tick(object sender, EventArgs e)
		{
            if ((bool)rdBtnRotate.IsChecked)
            {
                TxtBxXVal.Text = AngleX.ToString("F1");
                TxtBxYVal.Text = AngleY.ToString("F1");
                TxtBxZVal.Text = AngleZ.ToString("F1");
            }
            else if ((bool)rdBtnTranslate.IsChecked)
            {
                TxtBxXVal.Text = TranslationX.ToString("F1");
                TxtBxYVal.Text = TranslationY.ToString("F1");
            }
            else if ((bool)rdBtnScale.IsChecked)
            {
                TxtBxYVal.Text = Scale.ToString("F1");
            }
		}

        /// <summary>
        /// Sets m_Close first so Window_Closing lets this close through instead of hiding. This
        /// method hides the inherited Close, so a call made through a plain Window reference runs
        /// the base method and is turned into a hide.
        /// </summary>
        public void Close()
        {
            m_Close = true;
            base.Close();
        }

        /// <summary>
        /// Chooses millimetre or inch captions; read through DefaultUnits.
        /// </summary>
        Units m_DefaultUnits = Units.MM;

        /// <summary>
        /// Set only by Close; while it is false, Window_Closing cancels every close and hides the
        /// window.
        /// </summary>
        bool m_Close = false;
        /// <summary>
        /// Platform size per axis in model units; index 0 is X and 1 is Y. Index 2 is stored by
        /// SetExtents but not read here.
        /// </summary>
        public float[] PlatformExtents = new float[3];
        
        /// <summary>
        /// Slider travel in pixels. Thumb offsets are clamped to ±125, half this value, and model
        /// units per pixel are extent / 250.
        /// </summary>
        private const double m_SliderRange = 250;
        private const double m_AngleRange = 180;
        /// <summary>
        /// Number of label steps on each side of zero on the translation rulers.
        /// </summary>
        private const double m_TranslateRange = 5;
        /// <summary>
        /// Scale percentage at slider offset 0, and the centre label of the scale ruler.
        /// </summary>
        private const double m_ScaleRange = 100;
        /// <summary>
        /// Lowest scale percentage a slider drag may reach; _Show also adds it as a 10 pixel offset
        /// to Top.
        /// </summary>
        private const double m_ScaleMin = 10.0;  

        /// <summary>
        /// Running totals in degrees shown on the dials. Drags keep them within (-360, 360) with %,
        /// which keeps the sign of the dividend.
        /// </summary>
        double m_AngleX = 0;
        double m_AngleY = 0;
        double m_AngleZ = 0;

        /// <summary>
        /// Vertical slider offsets in pixels, negative upwards, kept within ±125 by the drags;
        /// TranslationX and TranslationY convert them to model units.
        /// </summary>
        double m_TransltX = 0;
        double m_TransltY = 0;

        /// <summary>
        /// Scale slider offset in pixels, in the same direction as the translation offsets; see
        /// Scale for the mapping to percent.
        /// </summary>
        double m_Scale = 0;

        ArrayList m_TranslLabelsX = new ArrayList();
        ArrayList m_TranslLabelsY = new ArrayList();
        /// <summary>
        /// Last scale percentage sent to the owner or set through Scale. Drags and Apply send the
        /// ratio new / m_ScalePrev, so the owner receives factors, not absolute sizes: going from
        /// 100 to 150 sends 1.5.
        /// </summary>
        double m_ScalePrev = m_ScaleRange;
        /// <summary>
        /// Refreshes the text boxes during drags; drag handlers start it and the MouseLeave
        /// handlers stop it.
        /// </summary>
        private DispatcherTimer m_dispatcherTimer = new DispatcherTimer();

        /// <summary>
        /// Cancelling the close and hiding keeps this instance and its totals alive, so _Show can
        /// display it again unchanged.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Close == false)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Lets the user move the window by dragging on any part that does not handle the button
        /// itself.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Resets the dialog's totals and redraws without telling the owner; btnReset_Click pairs
        /// it with ResetTransform so both sides agree. m_ScalePrev goes back to 100, so the next
        /// scale ratio is measured from 100 %.
        /// </summary>
        public void Clear()
        {
            m_AngleX = 0;
            m_AngleY = 0;
            m_AngleZ = 0;
            m_TransltX = 0;
            m_TransltY = 0;
            m_TranslLabelsX.Clear();
            m_TranslLabelsY.Clear();
            m_Scale = 0;
            m_ScalePrev = m_ScaleRange;
            UpdateKnobs();
        }




        /// <summary>
        /// Owner is set before Show because every handler casts Owner to MainWindow. The window
        /// goes to the right edge of the owner's first grid column less 90 pixels, and vertically
        /// to the first row's height plus half the second row's plus 10. UpdateKnobs runs before
        /// Show so the controls match the checked mode when first seen.
        /// </summary>
        public void _Show(MainWindow Win)
        {
            Owner = Win;

            double top = Win.Top + Win.MainGrid.RowDefinitions[0].ActualHeight + (Win.MainGrid.RowDefinitions[1].ActualHeight * 0.5);

            double left = Win.Left + Win.MainGrid.ColumnDefinitions[0].ActualWidth;

            Left = left + -90; 
            Top = top + m_ScaleMin;

            UpdateKnobs();

            Show();
        }

        /// <summary>
        /// Hides rather than closes, keeping the instance and its state for reuse.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }


        #endregion

        #region KNOB EVENTS...

        /// <summary>
        /// Turns a horizontal drag into an angle, the arctangent of the move over the thumb height,
        /// in degrees. With height 100, a 10 pixel move gives atan(0.1) ≈ 5.7°. Only rotate mode
        /// reacts. The total and dial are updated, but ApplyRotate gets only this step's angle
        /// because the owner takes increments. The timer is started so the text box follows the
        /// drag.
        /// </summary>
        private void ThumbX_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double deltaHorizontal;
            double angle;

            deltaHorizontal = e.HorizontalChange;
            angle = Math.Atan(deltaHorizontal / ThumbX.ActualHeight)*180/Math.PI;

            if ((bool)rdBtnRotate.IsChecked)
            {
                m_AngleX += angle;
                // % keeps the sign, so 370 becomes 10 and -370 becomes -10; the owner is
                // unaffected because it received only the step.
                m_AngleX = m_AngleX % 360;
                DialX.RenderTransform = new RotateTransform(m_AngleX);
                ((MainWindow)Owner).ApplyRotate(angle,0,0);
                if (m_dispatcherTimer.IsEnabled == false)
                {
                    m_dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Same as ThumbX_DragDelta, for the Y knob and dial.
        /// </summary>
        private void ThumbY_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double deltaHorizontal;
            double angle;

            deltaHorizontal = e.HorizontalChange;
            angle = Math.Atan(deltaHorizontal / ThumbY.ActualHeight) * 180 / Math.PI;


            if ((bool)rdBtnRotate.IsChecked)
            {
                m_AngleY += angle;
                m_AngleY = m_AngleY % 360;
                DialY.RenderTransform = new RotateTransform(m_AngleY);
                ((MainWindow)Owner).ApplyRotate(0, angle, 0);
                if (m_dispatcherTimer.IsEnabled == false)
                {
                    m_dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Same as ThumbX_DragDelta, for the Z knob and dial.
        /// </summary>
        private void ThumbZ_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double deltaHorizontal;
            double angle;

            deltaHorizontal = e.HorizontalChange;
            angle = Math.Atan(deltaHorizontal / ThumbZ.ActualHeight) * 180 / Math.PI;


            if ((bool)rdBtnRotate.IsChecked)
            {
                m_AngleZ += angle;
                m_AngleZ = m_AngleZ % 360;

                DialZ.RenderTransform = new RotateTransform(m_AngleZ);
                ((MainWindow)Owner).ApplyRotate(0, 0, angle);
                if (m_dispatcherTimer.IsEnabled == false)
                {
                    m_dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Writes the eleven ruler labels from +5 to -5 steps, rounded to whole numbers. In
        /// translate mode a step is extent / 2 / 5, so the ends are ± half the extent, matching
        /// TranslationX at the slider ends; with extent 200 the labels run 100, 80 … -100. In scale
        /// mode they are 100 ± 20 per step, 200 down to 0, matching Scale at offsets -125 and +125,
        /// and the extent is not used. In rotate mode nothing is written.
        /// </summary>
        private void UpdateScaleLabels(   ArrayList Labels,
                                            double PlatformExtent,
                                             Label lblP5, Label lblP4, Label lblP3, Label lblP2, Label lblP1, Label lbl0,
                                             Label lblN1, Label lblN2, Label lblN3, Label lblN4, Label lblN5)
        {
            Double step;

            if ((bool)rdBtnTranslate.IsChecked)
            {
                step = PlatformExtent / 2.0 / m_TranslateRange;
                lblP5.Content = (step * 5).ToString("F0");
                lblP4.Content = (step * 4).ToString("F0");
                lblP3.Content = (step * 3).ToString("F0");
                lblP2.Content = (step * 2).ToString("F0");
                lblP1.Content = (step * 1).ToString("F0");
                lbl0.Content = "0";
                lblN1.Content = (step * -1).ToString("F0");
                lblN2.Content = (step * -2).ToString("F0");
                lblN3.Content = (step * -3).ToString("F0");
                lblN4.Content = (step * -4).ToString("F0");
                lblN5.Content = (step * -5).ToString("F0");
            }
            else if ((bool)rdBtnScale.IsChecked)
            {
                step = 20;
                lblP5.Content = ((step * 5) + m_ScaleRange).ToString("F0");
                lblP4.Content = ((step * 4) + m_ScaleRange).ToString("F0");
                lblP3.Content = ((step * 3) + m_ScaleRange).ToString("F0");
                lblP2.Content = ((step * 2) + m_ScaleRange).ToString("F0");
                lblP1.Content = ((step * 1) + m_ScaleRange).ToString("F0");
                lbl0.Content = m_ScaleRange.ToString("F0");
                lblN1.Content = ((step * -1) + m_ScaleRange).ToString("F0");
                lblN2.Content = ((step * -2) + m_ScaleRange).ToString("F0");
                lblN3.Content = ((step * -3) + m_ScaleRange).ToString("F0");
                lblN4.Content = ((step * -4) + m_ScaleRange).ToString("F0");
                lblN5.Content = ((step * -5) + m_ScaleRange).ToString("F0");
            }

        }

        /// <summary>
        /// The rulers are written only on this click, so extents set by SetExtents afterwards show
        /// on the rulers at the next click.
        /// </summary>
        private void rdBtnTranslate_Click(object sender, RoutedEventArgs e)
        {
            UpdateKnobs();
            UpdateScaleLabels(null, PlatformExtents[0], lblScaleXP5, lblScaleXP4, lblScaleXP3, lblScaleXP2, lblScaleXP1, lblScaleX0, lblScaleXN1, lblScaleXN2, lblScaleXN3, lblScaleXN4, lblScaleXN5);
            UpdateScaleLabels(null, PlatformExtents[1], lblScaleYP5, lblScaleYP4, lblScaleYP3, lblScaleYP2, lblScaleYP1, lblScaleY0, lblScaleYN1, lblScaleYN2, lblScaleYN3, lblScaleYN4, lblScaleYN5);
        }

        /// <summary>
        /// Rotate mode uses the fixed degree labels written by UpdateKnobs, so the rulers are not
        /// rewritten.
        /// </summary>
        private void rdBtnRotate_Click(object sender, RoutedEventArgs e)
        {
            UpdateKnobs();
        }

        /// <summary>
        /// Both rulers get the same percentage labels; the extents passed in are ignored in scale
        /// mode.
        /// </summary>
        private void rdBtnScale_Click(object sender, RoutedEventArgs e)
        {
            UpdateKnobs();
            UpdateScaleLabels(null, PlatformExtents[0], lblScaleXP5, lblScaleXP4, lblScaleXP3, lblScaleXP2, lblScaleXP1, lblScaleX0, lblScaleXN1, lblScaleXN2, lblScaleXN3, lblScaleXN4, lblScaleXN5);
            UpdateScaleLabels(null, PlatformExtents[1], lblScaleYP5, lblScaleYP4, lblScaleYP3, lblScaleYP2, lblScaleYP1, lblScaleY0, lblScaleYN1, lblScaleYN2, lblScaleYN3, lblScaleYN4, lblScaleYN5);
        }

        /// <summary>
        /// Rebuilds the dialog for the checked mode from the stored totals: visibility of text
        /// boxes, unit labels, knobs and sliders, their mode-specific margins, the text, and the
        /// dial rotations and slider offsets. Each margin is copied into m, changed and assigned
        /// back because Thickness is a struct and a property's fields cannot be set in place. With
        /// no mode checked it changes nothing.
        /// </summary>
        public void UpdateKnobs()
        {
            Thickness m;
            
            // Rotate mode shows all three knobs and text boxes and hides both sliders.
            if ((bool)rdBtnRotate.IsChecked)
            {
                TxtBxXVal.Visibility = Visibility.Visible;
                TxtBxXVal.Text = AngleX.ToString("F1");
                m = TxtBxXVal.Margin;
                m.Left = 4;
                TxtBxXVal.Margin = m;

                TxtBxYVal.Visibility = Visibility.Visible;
                TxtBxYVal.Text = AngleY.ToString("F1");
                m = TxtBxYVal.Margin;
                m.Left = 59;
                m.Top = 510;
                TxtBxYVal.Margin = m;

                TxtBxZVal.Visibility = Visibility.Visible;
                TxtBxZVal.Text = AngleZ.ToString("F1");
                
                lblXUnits.Visibility = Visibility.Visible;
                lblXUnits.Content = "X[deg]";
                m = lblXUnits.Margin;
                m.Left = 4;
                lblXUnits.Margin = m;                
                
                lblYUnits.Visibility = Visibility.Visible;
                lblYUnits.Content = "Y[deg]";
                m = lblYUnits.Margin;
                m.Left = 52;
                m.Top = 485;
                lblYUnits.Margin = m;

                lblZUnits.Visibility = Visibility.Visible;
                lblZUnits.Content = "Z[deg]";

                lblX.Visibility = Visibility.Visible;
                m = lblX.Margin;
                m.Left = 140;
                m.Top = 59;
                lblX.Margin = m;
                KnobX.Visibility = Visibility.Visible;
                DialX.RenderTransform = new RotateTransform(m_AngleX);
                lblX0.Content = "0";
                lblX45.Content = "45";
                lblX90.Content = "90";
                lblX135.Content = "135";
                lblX180.Content = "180";
                lblX225.Content = "225";
                lblX270.Content = "270";
                lblX315.Content = "315";

                lblY.Visibility = Visibility.Visible;
                m = lblY.Margin;
                m.Left = 140;
                m.Top = 189;
                lblY.Margin = m;
                KnobY.Visibility = Visibility.Visible;
                DialY.RenderTransform = new RotateTransform(m_AngleY);
                lblY0.Content = "0";
                lblY45.Content = "45";
                lblY90.Content = "90";
                lblY135.Content = "135";
                lblY180.Content = "180";
                lblY225.Content = "225";
                lblY270.Content = "270";
                lblY315.Content = "315";

                lblZ.Visibility = Visibility.Visible;
                KnobZ.Visibility = Visibility.Visible;
                DialZ.RenderTransform = new RotateTransform(m_AngleZ);
                lblZ0.Content = "0";
                lblZ45.Content = "45";
                lblZ90.Content = "90";
                lblZ135.Content = "135";
                lblZ180.Content = "180";
                lblZ225.Content = "225";
                lblZ270.Content = "270";
                lblZ315.Content = "315";

                SliderX.Visibility = Visibility.Collapsed;
                SliderY.Visibility = Visibility.Collapsed;
            }
            else if ((bool)rdBtnTranslate.IsChecked)
            {
                // Translate mode shows the two sliders and the X and Y boxes, hides the Z box and
                // the knobs, and places the thumbs at the stored offsets.
                TxtBxXVal.Visibility = Visibility.Visible;
                TxtBxXVal.Text = TranslationX.ToString("F1");
                m = TxtBxXVal.Margin;
                m.Left = 28;
                TxtBxXVal.Margin = m;

                TxtBxYVal.Visibility = Visibility.Visible;
                TxtBxYVal.Text = TranslationY.ToString("F1");
                m = TxtBxYVal.Margin;
                m.Left = 89;
                m.Top = 510;
                TxtBxYVal.Margin = m;

                TxtBxZVal.Visibility = Visibility.Collapsed;

                lblXUnits.Visibility = Visibility.Visible;
                // Only the captions follow DefaultUnits; the values shown are not converted.
                if (DefaultUnits == Units.MM)
                    lblXUnits.Content = "X[mm]";
                else
                    lblXUnits.Content = "X[inch]";
                m = lblXUnits.Margin;
                m.Left = 28;
                lblXUnits.Margin = m;

                lblYUnits.Visibility = Visibility.Visible;
                if (DefaultUnits == Units.MM)
                    lblYUnits.Content = "Y[mm]";
                else
                    lblYUnits.Content = "Y[inch]";
                m = lblYUnits.Margin;
                m.Left = 82;
                m.Top = 485;
                lblYUnits.Margin = m;

                lblZUnits.Visibility = Visibility.Collapsed;

                lblX.Visibility = Visibility.Visible;
                m = lblX.Margin;
                m.Left = 36;
                m.Top = 20;
                lblX.Margin = m;
                KnobX.Visibility = Visibility.Collapsed;

                lblY.Visibility = Visibility.Visible;
                m = lblY.Margin;
                m.Left = 114;
                m.Top = 20;
                lblY.Margin = m;
                KnobY.Visibility = Visibility.Collapsed;
                
                lblZ.Visibility = Visibility.Collapsed;
                KnobZ.Visibility = Visibility.Collapsed;

                SliderX.Visibility = Visibility.Visible;
                SliderXDial.RenderTransform = new TranslateTransform(0, m_TransltX);
                SliderY.Visibility = Visibility.Visible;
                SliderYDial.RenderTransform = new TranslateTransform(0, m_TransltY);
                m = SliderY.Margin;
                m.Left = 87;
                m.Top = 50;
                SliderY.Margin = m;
            }
            else if ((bool)rdBtnScale.IsChecked)
            {
                // Scale mode reuses the Y slider, its dial and the Y text box for the percentage
                // and hides every other control.
                TxtBxXVal.Visibility = Visibility.Collapsed;

                TxtBxYVal.Visibility = Visibility.Visible;
                TxtBxYVal.Text = Scale.ToString("F1");
                m = TxtBxYVal.Margin;
                m.Left = 86;
                m.Top = 510;
                TxtBxYVal.Margin = m;

                TxtBxZVal.Visibility = Visibility.Collapsed;

                lblXUnits.Visibility = Visibility.Collapsed;

                lblYUnits.Visibility = Visibility.Visible;
                lblYUnits.Content = "Scale %";
                m = lblYUnits.Margin;
                m.Left = 21;
                m.Top = 508;
                lblYUnits.Margin = m;

                lblZUnits.Visibility = Visibility.Collapsed;

                lblX.Visibility = Visibility.Collapsed;
                KnobX.Visibility = Visibility.Collapsed;

                lblY.Visibility = Visibility.Collapsed;
                KnobY.Visibility = Visibility.Collapsed;

                lblZ.Visibility = Visibility.Collapsed;
                KnobZ.Visibility = Visibility.Collapsed;

                SliderX.Visibility = Visibility.Collapsed;
                SliderY.Visibility = Visibility.Visible;
                m = SliderY.Margin;
                m.Left = 47;
                m.Top = 50;
                SliderY.Margin = m;
                // The same thumb shows m_Scale here and m_TransltY in translate mode, so switching
                // modes moves it between the two stored offsets.
                SliderYDial.RenderTransform = new TranslateTransform(0, m_Scale);
            }
        }

        /// <summary>
        /// Clears the dialog first and then calls the owner's ResetTransform, so both return to
        /// zero rotation, zero move and 100 % together.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            Clear();
            ((MainWindow)Owner).ResetTransform();
        }

        /// <summary>
        /// Parses all three boxes whatever the mode, so a hidden box must still hold a number. In
        /// rotate and translate mode the values are range-checked in X, Y, Z order; only the first
        /// one out of range is reported and reset, and nothing is applied. Otherwise the owner gets
        /// the difference between the typed value and the stored total, because its Apply methods
        /// take increments.
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            double valX, valY, valZ;
            // Text that is not a number applies nothing, and the boxes are set back from the stored
            // values. A box the current mode hides keeps its last text, so X and Z are rewritten too.
            if (!double.TryParse(TxtBxXVal.Text, out valX) || !double.TryParse(TxtBxYVal.Text, out valY) || !double.TryParse(TxtBxZVal.Text, out valZ))
            {
                TxtBxXVal.Text = AngleX.ToString("F1");
                TxtBxZVal.Text = AngleZ.ToString("F1");
                UpdateKnobs();
                return;
            }

            if ((bool)rdBtnRotate.IsChecked)
            {
                if (valX > 360 || valX < -360)
                {
                    DLGMessageBox msg = new DLGMessageBox(MessageBoxButton.OK);
                    msg._ShowDialog((MainWindow)Owner, "The X Rotation value must be within +/-360 degrees", 12);
                    TxtBxXVal.Text = AngleX.ToString("F1");
                }
                else if (valY > 360 || valY < -360)
                {
                    DLGMessageBox msg = new DLGMessageBox(MessageBoxButton.OK);
                    msg._ShowDialog((MainWindow)Owner, "The Y Rotation value must be within +/-360 degrees", 12);
                    TxtBxYVal.Text = AngleY.ToString("F1");
                }
                else if (valZ > 360 || valZ < -360)
                {
                    DLGMessageBox msg = new DLGMessageBox(MessageBoxButton.OK);
                    msg._ShowDialog((MainWindow)Owner, "The Z Rotation value must be within +/-360 degrees", 12);
                    TxtBxZVal.Text = AngleZ.ToString("F1");
                }
                else
                {
                    // Deltas must use the old totals, so they are taken before the fields change.
                    // Example: stored X 30, typed 45, the owner turns X by 15.
                    double deltaAngleX = valX - AngleX;
                    double deltaAngleY = valY - AngleY;
                    double deltaAngleZ = valZ - AngleZ;

                    // Typed values are stored as they are, so ±360 stays ±360 rather than becoming
                    // 0.
                    m_AngleX = valX;
                    m_AngleY = valY;
                    m_AngleZ = valZ;

                    UpdateKnobs();
                    ((MainWindow)Owner).ApplyRotate(deltaAngleX, deltaAngleY, deltaAngleZ);
                    ((MainWindow)Owner).UpdateExtents();
                }
            }
            else if ((bool)rdBtnTranslate.IsChecked)
            {
                // Values beyond ±70 are refused with a message and that box shows the stored value
                // again.
                if (valX > 70 || valX < -70)
                {
                    DLGMessageBox msg = new DLGMessageBox(MessageBoxButton.OK);
                    msg._ShowDialog((MainWindow)Owner, "The X Tranlation value must be within +/-60 mm", 12);
                    TxtBxXVal.Text = TranslationX.ToString("F1");
                }
                else if (valY > 70 || valY < -70)
                {
                    DLGMessageBox msg = new DLGMessageBox(MessageBoxButton.OK);
                    msg._ShowDialog((MainWindow)Owner, "The Y Tranlation value must be within +/-60 mm", 12);
                    TxtBxYVal.Text = TranslationY.ToString("F1");
                }
                else
                {
                    // Deltas come from TranslationX and TranslationY before the offsets change.
                    // Example with extent 200: stored 10 and typed 30 move the owner by 20, and
                    // the offset becomes -(250 / 200) × 30 = -37.5 pixels.
                    double deltaX = valX - TranslationX;
                    double deltaY = valY - TranslationY;

                    double temp;
                    temp = PlatformExtents[0];
                    m_TransltX = (-(m_SliderRange / temp) * valX);
                    temp = PlatformExtents[1];
                    m_TransltY = (-(m_SliderRange / temp) * valY);

                    // Unlike rotate and scale, a translation does not call UpdateExtents.
                    UpdateKnobs();
                    ((MainWindow)Owner).ApplyMove(deltaX, deltaY);
                }
            }
            else if ((bool)rdBtnScale.IsChecked)
            {
                // A scale of 0 % or less would flatten or mirror the model and leave m_ScalePrev at
                // zero; it is not applied, and the box shows the current scale again.
                if (valY <= 0)
                {
                    TxtBxYVal.Text = Scale.ToString("F1");
                    return;
                }
                // Same mapping as the Scale setter. Example: previous 100 %, typed 150 gives
                // m_Scale -62.5, sends ratio 1.5 and makes 150 the new base.
                m_Scale = (-((valY * 250.0 * (1.0 / 200.0)) - 125.0));
                double deltaScale;

                // The ratio must be taken before m_ScalePrev is overwritten, or it would always be
                // 1.
                deltaScale = Scale / m_ScalePrev;

                m_ScalePrev = Scale;
                UpdateKnobs();
                ((MainWindow)Owner).ApplySize(deltaScale);
                ((MainWindow)Owner).UpdateExtents();
            }
        }

        /// <summary>
        /// Extents are recomputed once, when the button is released in rotate or scale mode, rather
        /// than on every drag step.
        /// </summary>
        private void KnobX_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if ((bool)rdBtnRotate.IsChecked) ((MainWindow)Owner).UpdateExtents();
            else if ((bool)rdBtnScale.IsChecked) ((MainWindow)Owner).UpdateExtents();
        }

        private void KnobY_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if ((bool)rdBtnRotate.IsChecked) ((MainWindow)Owner).UpdateExtents();
            else if ((bool)rdBtnScale.IsChecked) ((MainWindow)Owner).UpdateExtents();
        }

        private void KnobZ_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            if ((bool)rdBtnRotate.IsChecked) ((MainWindow)Owner).UpdateExtents();
            else if ((bool)rdBtnScale.IsChecked) ((MainWindow)Owner).UpdateExtents();
        }

        /// <summary>
        /// Stops the text refresh once the pointer leaves the knob; the next drag starts it again.
        /// </summary>
        private void KnobX_MouseLeave(object sender, MouseEventArgs e)
        {
            m_dispatcherTimer.Stop();
        }

        private void KnobY_MouseLeave(object sender, MouseEventArgs e)
        {
            m_dispatcherTimer.Stop();
        }

        private void KnobZ_MouseLeave(object sender, MouseEventArgs e)
        {
            m_dispatcherTimer.Stop();
        }
        
        /// <summary>
        /// Moves the X thumb by the vertical drag, clamped so the offset stays within ±125 pixels,
        /// and sends the owner the model distance for this step only. The sign flips because screen
        /// y grows downward. Example with extent 200: a 10 pixel upward drag (-10) moves +8; at
        /// offset -120 a -10 drag is cut to -5. Only translate mode reacts.
        /// </summary>
        private void SliderXThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double deltaVertical, deltax;
            double temp;
            temp = PlatformExtents[0];
            deltaVertical = e.VerticalChange;

            if ((bool)rdBtnTranslate.IsChecked)
            {
                //restrict thumb move
                if (m_TransltX + deltaVertical > 125)
                {
                    deltaVertical = 125 - m_TransltX;
                }
                else if (m_TransltX + deltaVertical < -125)
                {
                    deltaVertical = -125 - m_TransltX;
                }

                m_TransltX += deltaVertical;
                SliderXDial.RenderTransform = new TranslateTransform(0, m_TransltX);
                deltax = (temp / m_SliderRange) * -deltaVertical;
                ((MainWindow)Owner).ApplyMove(deltax, 0);
                if (m_dispatcherTimer.IsEnabled == false)
                {
                    m_dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Translate mode works as SliderXThumb_DragDelta with PlatformExtents[1]; scale mode
        /// applies the same ±125 clamp to m_Scale.
        /// </summary>
        private void SliderYThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double deltaVertical, deltay;
            double temp;
            temp = PlatformExtents[1];
            deltaVertical = e.VerticalChange;

            if ((bool)rdBtnTranslate.IsChecked)
            {
                //restrict thumb move
                if (m_TransltY + deltaVertical > 125)
                {
                    deltaVertical = 125 - m_TransltY;
                }
                else if (m_TransltY + deltaVertical < -125)
                {
                    deltaVertical = -125 - m_TransltY;
                }

                m_TransltY += deltaVertical;
                SliderYDial.RenderTransform = new TranslateTransform(0, m_TransltY);
                deltay = (temp / m_SliderRange) * -deltaVertical;
                ((MainWindow)Owner).ApplyMove(0, deltay);
                if (m_dispatcherTimer.IsEnabled == false)
                {
                    m_dispatcherTimer.Start();
                }
            }
            else if ((bool)rdBtnScale.IsChecked)
            {
                Double scale;
                
                //restrict thumb move
                if (m_Scale + deltaVertical > 125)
                {
                    deltaVertical = 125 - m_Scale;
                }
                else if (m_Scale + deltaVertical < -125)
                {
                    deltaVertical = -125 - m_Scale;
                }

                // A step that would take the scale below 10 %, an offset above 112.5, is dropped
                // whole rather than shortened, so the thumb can stop a few pixels short of that
                // limit.
                if ((((-(m_Scale + deltaVertical)) * 250.0 * (1.0 / 312.5)) + m_ScaleRange) >= m_ScaleMin)
                {
                    m_Scale += deltaVertical;
                    SliderYDial.RenderTransform = new TranslateTransform(0, m_Scale);
                    // Sends the ratio to the previous percentage. Example: from 100 %, a 10 pixel
                    // upward drag gives offset -10, 108 % and ratio 1.08.
                    scale = Scale / m_ScalePrev;
                    m_ScalePrev = Scale;
                    ((MainWindow)Owner).ApplySize(scale);
                }
                if (m_dispatcherTimer.IsEnabled == false)
                {
                    m_dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the text refresh once the pointer leaves the slider.
        /// </summary>
        private void SliderX_MouseLeave(object sender, MouseEventArgs e)
        {
            m_dispatcherTimer.Stop();
        }

        private void SliderY_MouseLeave(object sender, MouseEventArgs e)
        {
            m_dispatcherTimer.Stop();
        }

        /// <summary>
        /// Extents are recomputed at release only in rotate or scale mode; translation drags leave
        /// them as they are.
        /// </summary>
        private void SliderYThumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((bool)rdBtnRotate.IsChecked || (bool)rdBtnScale.IsChecked)
                ((MainWindow)Owner).UpdateExtents();
        }

        /// <summary>
        /// Same release rule as SliderYThumb_PreviewMouseLeftButtonUp.
        /// </summary>
        private void SliderXThumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if ((bool)rdBtnRotate.IsChecked || (bool)rdBtnScale.IsChecked)
                ((MainWindow)Owner).UpdateExtents();
        }
        #endregion
    }
}
