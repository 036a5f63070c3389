/*
 * Runs a print-options window with radio groups for material, fill and printer model, plus three
 * drag-sliders for raft, supports and units. _Show places it next to the owning MainWindow and
 * loads the radios from the shared Config. Each radio's Checked handler writes the choice into
 * Config, picks Config.CurrentPrintMode and updates the owner's title status. The slider text
 * ("ON"/"OFF", "MM"/"INCH") is the state that the public properties read back. Raft and supports
 * reach Config during the drag, while a units change is applied only by the save button.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace Norvirex
{
    public partial class DLGOptions : Window
    {
        /// <summary>
        /// Shared configuration handed in by _Show; every Checked handler tests it for null, so
        /// radio changes made before _Show touch nothing.
        /// </summary>
        private Config m_Config = null;
        /// <summary>
        /// Remembered Cube2 fill and material choices, written only in the CUBE2 branch of the
        /// Checked handlers; radioButtonCube2_Checked reads them to restore the radios after a
        /// switch back from Cube.
        /// </summary>
        private bool hollow;
        private bool solid;
        private bool strong;
        private bool pla;
        private bool abs;

        /// <summary>
        /// Direction of the most recent drag step on a slider thumb; MouseLeave uses it to decide
        /// which end the thumb snaps to.
        /// </summary>
        private enum MouseMoveDirectn
        {
            Undef = 0,
            /// <summary>
            /// XP means the pointer moved toward larger X, XN toward smaller X; Undef is kept until
            /// the first movement with a changed X.
            /// </summary>
            XP,
            XN,
        }

        /// <summary>
        /// One field serves all three sliders and is never reset on press, so it keeps the
        /// direction of the latest drag on any slider.
        /// </summary>
        private MouseMoveDirectn m_LastMouseMoveDirectn = MouseMoveDirectn.Undef;
        /// <summary>
        /// Set to the press point by the thumb's MouseLeftButtonDown, then overwritten by each
        /// MouseMove so the next move is compared with the previous one.
        /// </summary>
        private Point m_LastMouseDnPos = new Point(0.0, 0.0);

        /// <summary>
        /// Side of the track where the slider label sits; SliderBtnSetText puts the text at margin
        /// 17 (Left) or 33 (Right), and SliderBtnUpdateCtrl puts the thumb at the opposite end.
        /// </summary>
        private enum TextPos
        {
            Left = 0,
            Right
        }
        
        /// <summary>
        /// Reads the fill radios in priority order: Hollow, then Strong, and Solid whenever neither
        /// of those is checked.
        /// </summary>
        public FillStyle FillStyle
        {
            get
            {
                bool? Val;
                // IsChecked is nullable, so comparing with true treats both null and false as
                // unchecked.
                Val = this.rdBtnHollow.IsChecked;
                if (Val == true && Val == true)
                {
                    return FillStyle.Hollow;
                }
                else
                {
                    Val = this.rdBtnStrong.IsChecked;
                    if (Val == true && Val == true)
                        return FillStyle.Strong;
                    else
                        return FillStyle.Solid;
                }
            }
            // Only the three known fill values check a radio; any other value leaves the radios as
            // they are.
            set
            {
                if (value.Equals(FillStyle.Hollow))
                {
                    this.rdBtnHollow.IsChecked = true;
                }
                else if (value.Equals(FillStyle.Strong))
                {
                    this.rdBtnStrong.IsChecked = true;
                }
                else if (value.Equals(FillStyle.Solid))
                {
                    this.rdBtnSolid.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Getter is Inch only for the exact text "INCH"; any other text, including an empty one,
        /// reads as MM.
        /// </summary>
        public Units DefaultUnits
        {
            get
            {
                if (this.BtnUnitsTxt.Text == "INCH")
                {
                    return Units.Inch;
                }
                else
                {
                    return Units.MM;
                }
            }
            // MM puts the label on the left and the thumb at the right end (margin 52); Inch does
            // the reverse (label at 33, thumb at 12).
            set
            {
                if (value == Units.MM)
                {
                    SliderBtnSetText(this.BtnUnitsTxt, "MM", TextPos.Left);
                    SliderBtnUpdateCtrl(TextPos.Left, this.BtnUnitsThumb);
                }
                else
                {
                    SliderBtnSetText(this.BtnUnitsTxt, "INCH", TextPos.Right);
                    SliderBtnUpdateCtrl(TextPos.Right, this.BtnUnitsThumb);
                }
            }
        }

        /// <summary>
        /// ON/OFF slider backed by the label text; "ON" pairs with a label on the left and a thumb
        /// at the right end.
        /// </summary>
        public bool CreateRaft
        {
            get
            {
                if (this.BtnRaftTxt.Text == "ON")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value)
                {
                    SliderBtnSetText(this.BtnRaftTxt, "ON", TextPos.Left);
                    SliderBtnUpdateCtrl(TextPos.Left, this.BtnRaftThumb);
                }
                else
                {
                    SliderBtnSetText(this.BtnRaftTxt, "OFF", TextPos.Right);
                    SliderBtnUpdateCtrl(TextPos.Right, this.BtnRaftThumb);
                }
            }
        }

        /// <summary>
        /// Same ON/OFF slider scheme as CreateRaft, applied to the supports controls.
        /// </summary>
        public bool CreateSupports
        {
            get
            {
                if (this.BtnSupportsTxt.Text == "ON")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value)
                {
                    SliderBtnSetText(this.BtnSupportsTxt, "ON", TextPos.Left);
                    SliderBtnUpdateCtrl(TextPos.Left, this.BtnSupportsThumb);
                }
                else
                {
                    SliderBtnSetText(this.BtnSupportsTxt, "OFF", TextPos.Right);
                    SliderBtnUpdateCtrl(TextPos.Right, this.BtnSupportsThumb);
                }
            }
        }

		public DLGOptions()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Config_ must be given here before the window is made visible, because
		/// Window_IsVisibleChanged reads m_Config as soon as Show runs.
		/// </summary>
		public void _Show( MainWindow      Win
                         , Config          Config_ )
		{
			this.Owner = Win;
			m_Config = Config_;
			double X;
			// Vertical anchor is the owner's top plus rows 0 to 2 and half of row 3 of MainGrid;
			// the grid needs a completed layout for ActualHeight to be non-zero.
			double Y = Win.Top + 
				Win.MainGrid.RowDefinitions[0].ActualHeight +
				Win.MainGrid.RowDefinitions[1].ActualHeight +
				Win.MainGrid.RowDefinitions[2].ActualHeight +
				Win.MainGrid.RowDefinitions[3].ActualHeight*0.5;
            X = Win.Left + Win.MainGrid.ColumnDefinitions[0].ActualWidth;
			// Horizontal position is the owner's left plus column 0, half of column 1 and the
			// print-options button width, shifted 140 left; e.g. 100 + 200 + 300 + 40 − 140 gives
			// Left = 500.
			this.Left = X + 
				Win.MainGrid.ColumnDefinitions[1].ActualWidth*0.5 + 
				Win.btnPrintOptions.ActualWidth +
				-140;
			this.Top = Y + -380.0;
            // Checking a material radio runs its Checked handler, which also sets CurrentPrintMode
            // and the owner title; a material outside the three cases leaves the radios unchanged.
            switch (m_Config.global.Material)
            {
                case MATERIAL.PLA:
                    this.rdBtnPLA.IsChecked = true;
                    break;
                case MATERIAL.ABS:
                    this.rdBtnABS.IsChecked = true;
                    break;
                case MATERIAL.PLAABS:
                    this.rdBtnPLAABS.IsChecked = true;
                    break;
            }
            // PrintFill maps to radios as AlmostHollow→Hollow, SemiHollow→Strong and
            // SemiSolid→Solid, the same pairing the fill handlers write back.
            switch (m_Config.global.PrintFill)
            {
                case PRINTFILL.AlmostHollow:
                    this.rdBtnHollow.IsChecked = true;
                    break;
                case PRINTFILL.SemiHollow:
                    this.rdBtnStrong.IsChecked = true;
                    break;
                case PRINTFILL.SemiSolid:
                    this.rdBtnSolid.IsChecked = true;
                    break;
            }
            // The model radio comes last: its handler re-checks fill and material from the flags
            // the two switches above have just set, so the stored choice is not replaced.
            if (m_Config.global.Model == MODEL.CUBE2)
            {
                this.radioButtonCube2.IsChecked = true;
            }
            else
            {
                this.radioButtonCube.IsChecked = true;
            }
			// Show raises IsVisibleChanged, which loads the raft, supports and units sliders from
			// Config.
			this.Show();
		}

        /// <summary>
        /// Pressing on any uncaptured part of the window drags it; the thumb press handlers mark
        /// the event handled so it does not bubble up to this handler.
        /// </summary>
        void Window_MouseLeftButtonDown(
          object sender, 
          MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Runs on both show and hide, so each time the sliders are set from Config; an unsaved
        /// units drag is discarded because units reach Config only on save.
        /// </summary>
        private void Window_IsVisibleChanged(
          object sender, 
          DependencyPropertyChangedEventArgs e)
        {
            CreateRaft = m_Config.global.CreateRaft;
            CreateSupports = m_Config.global.CreateSupports;
            DefaultUnits = m_Config.global.DefaultUnits;
        }

        /// <summary>
        /// Raft and supports were written to Config during the drag, so only units need applying
        /// here before everything is saved.
        /// </summary>
        private void btnSavePrntOptions_Click(
          object sender, 
          RoutedEventArgs e)
        {
            // Unit Type
            if (m_Config.global.DefaultUnits != DefaultUnits)
            {
                // Units change only when the owner unloads all models; if it refuses, the slider
                // is set back to the stored units.
                if (((MainWindow)Owner).UnloadAllModels())
                {
                    m_Config.global.DefaultUnits = DefaultUnits;
                    ((MainWindow)Owner)._Platform.SetWorkingVolume(m_Config.global.DefaultUnits);
                    // Switching to MM scales the owner's displayed numbers by IN_MM, and switching
                    // to inches by its reciprocal, so sizes keep their physical meaning.
                    if (m_Config.global.DefaultUnits == Units.MM)
                        ((MainWindow)Owner).ReSizeNumbers(((MainWindow)Owner)._Platform.IN_MM);
                    else
                        ((MainWindow)Owner).ReSizeNumbers(1.0f / ((MainWindow)Owner)._Platform.IN_MM);
                    ((MainWindow)Owner).SetUnitsTitleStatus(m_Config.global.DefaultUnits);
                }
                else
                    DefaultUnits = m_Config.global.DefaultUnits;
                ((MainWindow)Owner).ResetISOView();
            }

            // Saved on every click, even when the units were unchanged.
            m_Config.Save();
        }

        /// <summary>
        /// A release anywhere on the window snaps each of the three thumbs to the end matching its
        /// label, so a thumb left mid-track after the pointer slid off lands correctly.
        /// </summary>
        private void Window_MouseLeftButtonUp(
          object sender, 
          MouseButtonEventArgs e)
        {
            if (this.BtnRaftTxt.Text == "ON")
            {
                SliderBtnUpdateCtrl(TextPos.Left, this.BtnRaftThumb);
            }
            else
            {
                SliderBtnUpdateCtrl(TextPos.Right, this.BtnRaftThumb);
            }
            if (this.BtnSupportsTxt.Text == "ON")
            {
                SliderBtnUpdateCtrl(TextPos.Left, this.BtnSupportsThumb);
            }
            else
            {
                SliderBtnUpdateCtrl(TextPos.Right, this.BtnSupportsThumb);
            }
            if (this.BtnUnitsTxt.Text == "MM")
            {
                SliderBtnUpdateCtrl(TextPos.Left, this.BtnUnitsThumb);
            }
            else
            {
                SliderBtnUpdateCtrl(TextPos.Right, this.BtnUnitsThumb);
            }
        }

        #region RaftBtn
        /// <summary>
        /// Records where the drag starts, relative to the slider, and marks the event handled so
        /// the window's DragMove handler does not start.
        /// </summary>
        private void BtnRaftThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_LastMouseDnPos = e.GetPosition(this.BtnRaft);
            e.Handled = true;
        }

        /// <summary>
        /// Snaps the thumb to the end that matches the current label.
        /// </summary>
        private void BtnRaftThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.BtnRaftTxt.Text == "ON")
            {
                SliderBtnUpdateCtrl(TextPos.Left, this.BtnRaftThumb);
            }
            else
            {
                SliderBtnUpdateCtrl(TextPos.Right, this.BtnRaftThumb);
            }
        }

        /// <summary>
        /// While the button is held, the thumb follows the pointer and the label flips at X = 41,
        /// halfway between the thumb stops 12 and 52 when the pointer is about 10 right of the
        /// thumb's left edge.
        /// </summary>
        private void BtnRaftThumb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point Pt = e.GetPosition(this.BtnRaft);
                // When X is unchanged the direction stays as it was, so a vertical wobble does not
                // reverse it.
                if (Pt.X > m_LastMouseDnPos.X)
                {
                    m_LastMouseMoveDirectn = MouseMoveDirectn.XP;
                }
                else if (Pt.X < m_LastMouseDnPos.X)
                {
                    m_LastMouseMoveDirectn = MouseMoveDirectn.XN;
                }
                // Updated only after the comparison, so the direction always reflects this step
                // against the previous one.
                m_LastMouseDnPos = Pt;
                // Flips happen only on crossing: the label check stops repeated config writes and
                // title updates while the pointer stays on one side.
                if (Pt.X > 41.0 && this.BtnRaftTxt.Text == "OFF")
                {
                    this.SliderBtnSetText(this.BtnRaftTxt, "ON", TextPos.Left);
                    m_Config.global.CreateRaft = this.CreateRaft;
                    ((MainWindow)Owner).SetRaftTitleStatus(m_Config.global.CreateRaft);
                }
                if (Pt.X <= 41.0 && this.BtnRaftTxt.Text == "ON")
                {
                    this.SliderBtnSetText(this.BtnRaftTxt, "OFF", TextPos.Right);
                    m_Config.global.CreateRaft = this.CreateRaft;
                    ((MainWindow)Owner).SetRaftTitleStatus(m_Config.global.CreateRaft);
                }
                Thickness Margin;
                Margin = this.BtnRaftThumb.Margin;
                // Thumb left edge is 10 left of the pointer, clamped to 12..52; e.g. X = 30 gives
                // 20, X = 70 gives 60 → 52, and X = 15 gives 5 → 12.
                Margin.Left = Pt.X - 10.0;
                if (Margin.Left < 12.0)
                {
                    Margin.Left = 12.0;
                }
                else if (Margin.Left > 52.0)
                {
                    Margin.Left = 52.0;
                }
                this.BtnRaftThumb.Margin = Margin;
            }
        }

        /// <summary>
        /// If the pointer leaves the thumb mid-drag, the thumb jumps to the end in the last drag
        /// direction and the label and config follow; with direction Undef nothing moves, yet the
        /// title is still refreshed.
        /// </summary>
        private void BtnRaftThumb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Thickness Margin;
                if (m_LastMouseMoveDirectn == MouseMoveDirectn.XP)
                {
                    this.SliderBtnSetText(this.BtnRaftTxt, "ON", TextPos.Left);
                    m_Config.global.CreateRaft = this.CreateRaft;
                    Margin = this.BtnRaftThumb.Margin;
                    Margin.Left = 52.0;
                    this.BtnRaftThumb.Margin = Margin;
                }
                else if (m_LastMouseMoveDirectn == MouseMoveDirectn.XN)
                {
                    this.SliderBtnSetText(this.BtnRaftTxt, "OFF", TextPos.Right);
                    m_Config.global.CreateRaft = this.CreateRaft;
                    Margin = this.BtnRaftThumb.Margin;
                    Margin.Left = 12.0;
                    this.BtnRaftThumb.Margin = Margin;
                }
                ((MainWindow)Owner).SetRaftTitleStatus(m_Config.global.CreateRaft);
            }
        }

        #endregion

        #region SupportsBtn
        /// <summary>
        /// Supports slider handlers mirror the raft ones, with positions taken relative to
        /// BtnSupports and CreateSupports kept in Config.
        /// </summary>
        private void BtnSupportsThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_LastMouseDnPos = e.GetPosition(this.BtnSupports);
            e.Handled = true;
        }

        private void BtnSupportsThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.BtnSupportsTxt.Text == "ON")
            {
                SliderBtnUpdateCtrl(TextPos.Left, this.BtnSupportsThumb);
            }
            else
            {
                SliderBtnUpdateCtrl(TextPos.Right, this.BtnSupportsThumb);
            }
        }

        /// <summary>
        /// Same drag rules as the raft thumb: 41 is the flip point and the thumb margin is clamped
        /// to 12..52.
        /// </summary>
        private void BtnSupportsThumb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point Pt = e.GetPosition(this.BtnSupports);
                if (Pt.X > m_LastMouseDnPos.X)
                {
                    m_LastMouseMoveDirectn = MouseMoveDirectn.XP;
                }
                else if (Pt.X < m_LastMouseDnPos.X)
                {
                    m_LastMouseMoveDirectn = MouseMoveDirectn.XN;
                }
                m_LastMouseDnPos = Pt;
                // Crossing right of 41 turns supports ON and crossing back turns it OFF, each
                // written to Config and the owner title at once.
                if (Pt.X > 41.0 && this.BtnSupportsTxt.Text == "OFF")
                {
                    this.SliderBtnSetText(this.BtnSupportsTxt, "ON", TextPos.Left);
                    m_Config.global.CreateSupports = this.CreateSupports;
                    ((MainWindow)Owner).SetSupportsTitleStatus(m_Config.global.CreateSupports);
                }
                if (Pt.X <= 41.0 && this.BtnSupportsTxt.Text == "ON")
                {
                    this.SliderBtnSetText(this.BtnSupportsTxt, "OFF", TextPos.Right);
                    m_Config.global.CreateSupports = this.CreateSupports;
                    ((MainWindow)Owner).SetSupportsTitleStatus(m_Config.global.CreateSupports);
                }
                Thickness Margin;
                Margin = this.BtnSupportsThumb.Margin;
                Margin.Left = Pt.X - 10.0;
                if (Margin.Left < 12.0)
                {
                    Margin.Left = 12.0;
                }
                else if (Margin.Left > 52.0)
                {
                    Margin.Left = 52.0;
                }
                this.BtnSupportsThumb.Margin = Margin;
            }
        }

        /// <summary>
        /// Snaps the supports thumb to the end matching the last drag direction when the pointer
        /// leaves mid-drag.
        /// </summary>
        private void BtnSupportsThumb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Thickness Margin;
                if (m_LastMouseMoveDirectn == MouseMoveDirectn.XP)
                {
                    this.SliderBtnSetText(this.BtnSupportsTxt, "ON", TextPos.Left);
                    m_Config.global.CreateSupports = this.CreateSupports;
                    Margin = this.BtnSupportsThumb.Margin;
                    Margin.Left = 52.0;
                    this.BtnSupportsThumb.Margin = Margin;
                }
                else if (m_LastMouseMoveDirectn == MouseMoveDirectn.XN)
                {
                    this.SliderBtnSetText(this.BtnSupportsTxt, "OFF", TextPos.Right);
                    m_Config.global.CreateSupports = this.CreateSupports;
                    Margin = this.BtnSupportsThumb.Margin;
                    Margin.Left = 12.0;
                    this.BtnSupportsThumb.Margin = Margin;
                }
                ((MainWindow)Owner).SetSupportsTitleStatus(m_Config.global.CreateSupports);
            }
        }
        #endregion
        #region UnitsBtn
        /// <summary>
        /// Units slider handlers follow the same pattern, but they only change the label; Config is
        /// updated by btnSavePrntOptions_Click.
        /// </summary>
        private void BtnUnitsThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_LastMouseDnPos = e.GetPosition(this.BtnUnits);
            e.Handled = true;
        }

        private void BtnUnitsThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.BtnUnitsTxt.Text == "MM")
            {
                SliderBtnUpdateCtrl(TextPos.Left, this.BtnUnitsThumb);
            }
            else
            {
                SliderBtnUpdateCtrl(TextPos.Right, this.BtnUnitsThumb);
            }
        }

        /// <summary>
        /// Right of X = 41 reads MM and left of it reads INCH, matching DefaultUnits, where MM puts
        /// the thumb at the right end.
        /// </summary>
        private void BtnUnitsThumb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point Pt = e.GetPosition(this.BtnUnits);
                if (Pt.X > m_LastMouseDnPos.X)
                {
                    m_LastMouseMoveDirectn = MouseMoveDirectn.XP;
                }
                else if (Pt.X < m_LastMouseDnPos.X)
                {
                    m_LastMouseMoveDirectn = MouseMoveDirectn.XN;
                }
                m_LastMouseDnPos = Pt;
                // No Config write or title update here; the label alone carries the pending units
                // choice until save.
                if( Pt.X > 41.0 && this.BtnUnitsTxt.Text == "INCH")
                {
                    this.SliderBtnSetText(this.BtnUnitsTxt, "MM", TextPos.Left);
                }
                if (Pt.X <= 41.0 && this.BtnUnitsTxt.Text == "MM")
                {
                    this.SliderBtnSetText(this.BtnUnitsTxt, "INCH", TextPos.Right);
                }
                Thickness Margin;
                Margin = this.BtnUnitsThumb.Margin;
                Margin.Left = Pt.X - 10.0;
                if (Margin.Left < 12.0)
                {
                    Margin.Left = 12.0;
                }
                else if (Margin.Left > 52.0)
                {
                    Margin.Left = 52.0;
                }
                this.BtnUnitsThumb.Margin = Margin;
            }
        }

        /// <summary>
        /// Snaps the units thumb on leaving mid-drag; only the label changes, never Config.
        /// </summary>
        private void BtnUnitsThumb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Thickness Margin;
                if (m_LastMouseMoveDirectn == MouseMoveDirectn.XP)
                {
                    this.SliderBtnSetText(this.BtnUnitsTxt, "MM", TextPos.Left);
                    Margin = this.BtnUnitsThumb.Margin;
                    Margin.Left = 52.0;
                    this.BtnUnitsThumb.Margin = Margin;
                }
                else if (m_LastMouseMoveDirectn == MouseMoveDirectn.XN)
                {
                    this.SliderBtnSetText(this.BtnUnitsTxt, "INCH", TextPos.Right);
                    Margin = this.BtnUnitsThumb.Margin;
                    Margin.Left = 12.0;
                    this.BtnUnitsThumb.Margin = Margin;
                }
            }
        }
        #endregion

        /// <summary>
        /// Changes only the left margin and keeps the other three sides of the existing Thickness.
        /// </summary>
        private void SliderBtnSetText(TextBlock TxtBlk, string Txt, TextPos Pos)
        {
            Thickness Margin;
            TxtBlk.Text = Txt;
            Margin = TxtBlk.Margin;

            // A Pos outside Left and Right leaves the margin unchanged while the text still
            // updates.
            switch (Pos)
            {
                case TextPos.Left:
                    Margin.Left = 17.0;
                    break;
                case TextPos.Right:
                    Margin.Left = 33.0;
                    break;
            }            
            TxtBlk.Margin = Margin;
        }

        /// <summary>
        /// Places the thumb at the end opposite the label: label Left puts the thumb at 52, label
        /// Right puts it at 12.
        /// </summary>
        private void SliderBtnUpdateCtrl(TextPos Pos, Ellipse Thumb)
        {
            Thickness Margin;
            Margin = Thumb.Margin;

            switch (Pos)
            {
                case TextPos.Left:
                    Margin.Left = 52.0;
                    break;
                case TextPos.Right:
                    Margin.Left = 12.0;
                    break;
            }            
            Thumb.Margin = Margin;
        }

        /// <summary>
        /// In CUBE2 mode the Hollow mode comes from the ABS set for ABS, and from the PLA set for
        /// PLA or any other material (including PLAABS); other models always use ABS_CUBE.Strong.
        /// </summary>
        private void rdBtnHollow_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.PrintFill = PRINTFILL.AlmostHollow;
                // Fill flags are updated only in this branch, so checks forced by Cube mode do not
                // overwrite the remembered Cube2 choice.
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    if (m_Config.global.Material == MATERIAL.PLA)
                        m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                    else if (m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS.Hollow;
                    else
                        m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                    hollow = true;
                    solid = false;
                    strong = false;
                }
                else
                {
                    m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                }
                ((MainWindow)Owner).SetPrintModeTitleStatus(PRINTFILL.AlmostHollow, m_Config.global.Material);
            }
        }

        /// <summary>
        /// Strong maps to PRINTFILL.SemiHollow; the mode set is chosen by material with the same
        /// ABS-or-PLA rule as the Hollow handler.
        /// </summary>
        private void rdBtnStrong_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.PrintFill = PRINTFILL.SemiHollow;
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    if (m_Config.global.Material == MATERIAL.PLA)
                        m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                    else if (m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS.Strong;
                    else
                        m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                    hollow = false;
                    solid = false;
                    strong = true;
                }
                else
                {
                    m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                }
                ((MainWindow)Owner).SetPrintModeTitleStatus(PRINTFILL.SemiHollow, m_Config.global.Material);
            }
        }

        /// <summary>
        /// Solid maps to PRINTFILL.SemiSolid; apart from the mode field, the branches match the
        /// other fill handlers.
        /// </summary>
        private void rdBtnSolid_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.PrintFill = PRINTFILL.SemiSolid;
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    if (m_Config.global.Material == MATERIAL.PLA)
                        m_Config.CurrentPrintMode = m_Config.PLA.Solid;
                    else if (m_Config.global.Material == MATERIAL.ABS)
                        m_Config.CurrentPrintMode = m_Config.ABS.Solid;
                    else
                        m_Config.CurrentPrintMode = m_Config.PLA.Solid;
                    hollow = false;
                    solid = true;
                    strong = false;
                }
                else
                {
                    m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                }
                ((MainWindow)Owner).SetPrintModeTitleStatus(PRINTFILL.SemiSolid, m_Config.global.Material);
            }
        }

        /// <summary>
        /// Picks the PLA mode matching the current fill: AlmostHollow→Hollow, SemiHollow→Strong and
        /// anything else→Solid.
        /// </summary>
        private void rdBtnPLA_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.Material = MATERIAL.PLA;
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow)
                        m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
                    else if (m_Config.global.PrintFill == PRINTFILL.SemiHollow)
                        m_Config.CurrentPrintMode = m_Config.PLA.Strong;
                    else
                        m_Config.CurrentPrintMode = m_Config.PLA.Solid;
                    pla = true;
                    abs = false;
                }
                else
                {
                    m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                }
                ((MainWindow)Owner).SetPrintModeTitleStatus(m_Config.global.PrintFill, MATERIAL.PLA);
            }
        }

        /// <summary>
        /// Same fill-to-mode mapping as PLA, drawn from the ABS set; only the CUBE2 branch records
        /// the material flags.
        /// </summary>
        private void rdBtnABS_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.Material = MATERIAL.ABS;
                if (m_Config.global.Model == MODEL.CUBE2)
                {
                    if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow)
                        m_Config.CurrentPrintMode = m_Config.ABS.Hollow;
                    else if (m_Config.global.PrintFill == PRINTFILL.SemiHollow)
                        m_Config.CurrentPrintMode = m_Config.ABS.Strong;
                    else
                        m_Config.CurrentPrintMode = m_Config.ABS.Solid;
                    pla = false;
                    abs = true;
                }
                else
                {
                    m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;
                }
                ((MainWindow)Owner).SetPrintModeTitleStatus(m_Config.global.PrintFill, MATERIAL.ABS);
            }
        }

    /// <summary>
    /// PLAABS uses the PLA mode set and marks both flags, which radioButtonCube2_Checked reads as
    /// the PLAABS choice.
    /// </summary>
    private void rdBtnPLAABS_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
      if (m_Config != null)
      {
        m_Config.global.Material = MATERIAL.PLAABS;
        if (m_Config.global.Model == MODEL.CUBE2)
        {
          if (m_Config.global.PrintFill == PRINTFILL.AlmostHollow)
            m_Config.CurrentPrintMode = m_Config.PLA.Hollow;
          else if (m_Config.global.PrintFill == PRINTFILL.SemiHollow)
            m_Config.CurrentPrintMode = m_Config.PLA.Strong;
          else
            m_Config.CurrentPrintMode = m_Config.PLA.Solid;
          pla = true;
          abs = true;
        }
        else
          m_Config.CurrentPrintMode = m_Config.ABS_CUBE.Strong;

        ((MainWindow) this.Owner).SetPrintModeTitleStatus(m_Config.global.PrintFill, MATERIAL.PLAABS);
      }
    }

        /// <summary>
        /// Model is stored first so that the Checked handlers raised by the radio checks below take
        /// their CUBE2 branch and record flags and modes.
        /// </summary>
        private void radioButtonCube2_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.Model = MODEL.CUBE2;
                this.rdBtnHollow.IsEnabled = true;
                this.rdBtnStrong.IsEnabled = true;
                this.rdBtnSolid.IsEnabled = true;
                this.rdBtnPLA.IsEnabled = true;
                this.rdBtnPLAABS.IsEnabled = true;
                // With no fill flag set the fill falls back to Solid; material falls back to ABS
                // unless pla is set, and both flags together mean PLAABS.
                if (hollow)
                    this.rdBtnHollow.IsChecked = true;
                else if (strong)
                    this.rdBtnStrong.IsChecked = true;
                else
                    this.rdBtnSolid.IsChecked = true;
                if (pla && abs)
                    this.rdBtnPLAABS.IsChecked = true;
                else if (pla) 
                    this.rdBtnPLA.IsChecked = true;
                else
                    this.rdBtnABS.IsChecked = true;
                ((MainWindow)Owner).SetMachineModelTitleStatus(MODEL.CUBE2);
            }
        }

        /// <summary>
        /// Cube allows only the Strong fill with ABS material; the model is stored first, so the
        /// forced checks below take the non-CUBE2 branch, which sets ABS_CUBE.Strong and leaves the
        /// remembered flags alone.
        /// </summary>
        private void radioButtonCube_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Config != null)
            {
                m_Config.global.Model = MODEL.CUBE;
                // rdBtnABS and rdBtnStrong stay enabled because they are the only choices that
                // remain valid for this model.
                this.rdBtnHollow.IsEnabled = false;
                this.rdBtnStrong.IsEnabled = true;
                this.rdBtnSolid.IsEnabled = false;
                this.rdBtnPLA.IsEnabled = false;
                this.rdBtnPLAABS.IsEnabled = false;
                // Through their Checked handlers these checks also write PRINTFILL.SemiHollow and
                // MATERIAL.ABS into Config.
                this.rdBtnStrong.IsChecked = true;
                this.rdBtnABS.IsChecked = true;
                ((MainWindow)Owner).SetMachineModelTitleStatus(MODEL.CUBE);
            }
        }
    }
}
