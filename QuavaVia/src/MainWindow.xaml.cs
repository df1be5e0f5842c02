/*
 * Runs a WPF window that switches between two input panels, shows six live coordinate values and
 * edits six step settings. The constructor starts three background threads on Communicate's static
 * loops, then InitialCheck sends five numbered requests and lays out the controls from the static
 * sInitial* fields. Every message to Communicate is text of the form number, colon, payload,
 * written through a new Communicate object each time. Two dispatcher timers started on Loaded poll
 * Communicate's static state. The arrow buttons rewrite the item at index 4 of a step combo box,
 * and each resulting selection change sends all six step values as one "12:" message.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuavaVia
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 數字格式
        /// </summary> 
        System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();


        /// <summary>
        /// Static, so they are shared by every MainWindow instance and visible to other classes;
        /// InitialCheck reads them straight after its requests, so they must already hold values by
        /// then.
        /// </summary>
        public static string sInitialMode;
        /// <summary>
        /// Index order is low, high and distance step for linear motion, then the same three for
        /// rotation, which matches the field order of the "12:" message.
        /// </summary>
        public static string[] sInitialParameter;
        public static string sInitialLight;
        public static string sInitialReference;
        public static string sCurAxial;

        /// <summary>
        /// 判斷Combox是否為程式內註冊
        /// </summary>
        public bool bComboReg = false;

        /// <summary>
        /// Created with the field initializers but not started until the constructor runs; the
        /// SelectionChanged handlers use TMQuickControlAlive.IsAlive to decide whether to send
        /// anything.
        /// </summary>
        Thread TMQuickControlAlive = new Thread(Communicate.CommAlive);
        Thread CommStaticRead = new Thread(Communicate.CommUIStaticRead);
        Thread CommDynamicRead = new Thread(Communicate.CommUIDynamicRead);

        public MainWindow()
        {
            InitializeComponent();

            // Background threads do not keep the process running, so closing the app does not wait
            // on these loops.
            TMQuickControlAlive.IsBackground = true;
            CommStaticRead.IsBackground = true;
            CommDynamicRead.IsBackground = true;
           
            TMQuickControlAlive.Start();
            CommStaticRead.Start();
            CommDynamicRead.Start();


            // Runs in the constructor, before Loaded, so the language dictionary is not merged yet
            // and the timers are not running.
            InitialCheck();

        }

        private void InitialCheck() 
        {
            Communicate CommWrite = new Communicate();

            // The replies are not awaited here: the fields read below are used as they stand when
            // this method continues.
            CommWrite.CommUIStaticWrite("1:Mode");
            CommWrite.CommUIStaticWrite("2:Parameter");
            CommWrite.CommUIStaticWrite("3:Light");
            CommWrite.CommUIStaticWrite("4:Reference");
            CommWrite.CommUIStaticWrite("5:Axial");

            // Any mode text other than "StickMove", including null, falls through to the joystick
            // layout; only the StickMove branch also hides the two notice text blocks.
            if (sInitialMode == "StickMove")
            {
                ScrollStickMove.Visibility=Visibility.Visible;
                ScrollJoyStick.Visibility=Visibility.Collapsed;
                btnStickMove.IsEnabled=false;
                btnJoyStick.IsEnabled=true;
                tblockDongle.Visibility=Visibility.Collapsed;
                tblockJoyUSB.Visibility=Visibility.Collapsed;
            }
            else
            {
                ScrollStickMove.Visibility=Visibility.Collapsed;
                ScrollJoyStick.Visibility=Visibility.Visible;
                btnJoyStick.IsEnabled=false;
                btnStickMove.IsEnabled=true;  
            }

            // If the box's selection differs from the stored value, the value is appended as an
            // extra item; SelectedIndex = 4 selects it only if the box held exactly four items
            // before the Add. sInitialParameter must have at least six entries and each box needs
            // a non-null selection.
            if (cbLowStepLin.SelectedValue.ToString() != sInitialParameter[0])
            {
                ComboBoxItem cbLowStepLinItem = new ComboBoxItem();

                cbLowStepLinItem.Content = sInitialParameter[0];
                cbLowStepLin.Items.Add(cbLowStepLinItem);
                // Changing the selection fires cbLowStepLin_SelectionChanged, which can already
                // send a "12:" message while the later boxes still hold their old values.
                cbLowStepLin.SelectedIndex = 4;
            }
            if (cbHighStepLin.SelectedValue.ToString() != sInitialParameter[1])
            {
                ComboBoxItem cbHighStepLinItem = new ComboBoxItem();

                cbHighStepLinItem.Content = sInitialParameter[1];
                cbHighStepLin.Items.Add(cbHighStepLinItem);
                cbHighStepLin.SelectedIndex = 4;
            }
            if (cbDisStepLin.SelectedValue.ToString() != sInitialParameter[2])
            {
                ComboBoxItem cbDisStepLinItem = new ComboBoxItem();

                cbDisStepLinItem.Content = sInitialParameter[2];
                cbDisStepLin.Items.Add(cbDisStepLinItem);
                cbDisStepLin.SelectedIndex = 4;
            }
            if (cbLowStepRot.SelectedValue.ToString() != sInitialParameter[3])
            {
                ComboBoxItem cbLowStepRotItem = new ComboBoxItem();

                cbLowStepRotItem.Content = sInitialParameter[3];
                cbLowStepRot.Items.Add(cbLowStepRotItem);
                cbLowStepRot.SelectedIndex = 4;
            }

            if (cbHighStepRot.SelectedValue.ToString() != sInitialParameter[4])
            {
                ComboBoxItem cbHighStepRotItem = new ComboBoxItem();

                cbHighStepRotItem.Content = sInitialParameter[4];
                cbHighStepRot.Items.Add(cbHighStepRotItem);
                cbHighStepRot.SelectedIndex = 4;
            }
            if (cbDisStepRot.SelectedValue.ToString()!=sInitialParameter[5])
            {
                ComboBoxItem cbDisStepRotItem = new ComboBoxItem();

                cbDisStepRotItem.Content = sInitialParameter[5];
                cbDisStepRot.Items.Add(cbDisStepRotItem);
                cbDisStepRot.SelectedIndex = 4;
            }
            
            // Convert.ToBoolean accepts "True" or "False" in any case and returns false for null;
            // other text throws. ckLight_Click sends the same "True"/"False" text.
            ckLight.IsChecked=Convert.ToBoolean(sInitialLight);
            // Setting IsChecked raises the Checked handler, so this also sends "14:Tool" or
            // "14:Base".
            if (sInitialReference == "Tool")
            {
                rbToolMove.IsChecked=true;
            }
            else
            {
                rbBaseMove.IsChecked=true;
            }
            // A resource reference, not a fixed string, so the label re-resolves the key when the
            // language dictionary is merged later in StickControlWindow_Loaded.
            lbOpMode.SetResourceReference(ContentProperty, sCurAxial);
        }


        #region 事件方法區

        /// <summary>
        /// Alive
        /// </summary>
        private void timer_Alive(object sender, EventArgs e)
        {
            // Ticks every 100 ms on the UI thread; green while Communicate.bStickAlive is true,
            // light gray otherwise.
            if (Communicate.bStickAlive) 
            {
                bdStickAlive.Background = Brushes.Green;
            }
            else 
            {
                bdStickAlive.Background = Brushes.LightGray;
            }
            
        }

        /// <summary>
        /// 畫面刷新
        /// </summary>
        private void timer_Shadow(object sender, EventArgs e)
        {
            // Ticks every 50 ms on the UI thread, so it can set control properties directly from
            // the values the reader threads leave in Communicate's static fields.
            OperatingSystem oppSys = Environment.OSVersion;
            
           
            // Re-applied each tick so a new sCurAxial key shows up within one tick; an empty key
            // is skipped and the label keeps its last text.
            if (!string.IsNullOrEmpty(sCurAxial))
                lbOpMode.SetResourceReference(ContentProperty, sCurAxial);

            // Communicate.sCurCoordinate must hold at least six entries, in X, Y, Z, RX, RY, RZ
            // order.
            lbCurrentX.Content = Communicate.sCurCoordinate[0];
            lbCurrentY.Content = Communicate.sCurCoordinate[1];
            lbCurrentZ.Content = Communicate.sCurCoordinate[2];
            lbCurrentRX.Content = Communicate.sCurCoordinate[3];
            lbCurrentRY.Content = Communicate.sCurCoordinate[4];
            lbCurrentRZ.Content = Communicate.sCurCoordinate[5];

            // This method only shows the button; it never hides it again.
            if(oppSys.Version.Major >= 10)
                btnJoyStick.Visibility=Visibility.Visible;

            // The notice and the 97-unit top margin apply only while the joystick panel is shown
            // and no USB joystick is flagged; otherwise the margin returns to 0 and the panel
            // grows back to 276.
            if (Communicate.bJoyStickUSB == false && ScrollJoyStick.Visibility == Visibility.Visible)
            {
                HomePage.Margin = new Thickness(0, 97, 0, 0);
                ScrollJoyStick.Height = 176;
                tblockDongle.Visibility = Visibility.Collapsed;
                tblockJoyUSB.Visibility = Visibility.Visible;
            }
            else
            {
                HomePage.Margin = new Thickness(0, 0, 0, 0);
                ScrollJoyStick.Height = 276;
                tblockDongle.Visibility = Visibility.Collapsed;
                tblockJoyUSB.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// JoyStick Start
        /// </summary>
        private void btnJoyStick_Click(object sender, RoutedEventArgs e)
        {
            // Disables its own button and enables the other so only one mode can be picked at a
            // time, swaps the visible panel, then sends "11:JoyStick"; btnStickMove_Click mirrors
            // this with "11:StickMove".
            Communicate CommWrite = new Communicate();
            btnJoyStick.IsEnabled = false;
            btnStickMove.IsEnabled = true;
            ScrollStickMove.Visibility=Visibility.Collapsed;
            ScrollJoyStick.Visibility=Visibility.Visible;
            CommWrite.CommUIStaticWrite("11:JoyStick");
        }

        /// <summary>
        /// StickMove Start
        /// </summary>
        private void btnStickMove_Click(object sender, RoutedEventArgs e)
        {
            Communicate CommWrite = new Communicate();
            btnStickMove.IsEnabled = false;
            btnJoyStick.IsEnabled = true;
            ScrollStickMove.Visibility=Visibility.Visible;
            ScrollJoyStick.Visibility = Visibility.Collapsed;
            CommWrite.CommUIStaticWrite("11:StickMove");
        }

        /// <summary>
        /// 畫面初始化(字典)
        /// </summary>
        private void StickControlWindow_Loaded(object sender, RoutedEventArgs e)
        {           
             
            ResourceDictionary languageDictionay = null;

            try
            { 
                // The file name comes from App.StartApp.arg1. On any load error the message is
                // shown and the current dictionaries stay as they are.
                languageDictionay = Application.LoadComponent(new Uri("Language\\" + App.StartApp.arg1 + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

            if (languageDictionay != null)
            {
                // Clearing first keeps a single language dictionary merged, so keys are not
                // shadowed by an earlier language.
                if (this.Resources.MergedDictionaries.Count > 0)
                    this.Resources.MergedDictionaries.Clear();
                this.Resources.MergedDictionaries.Add(languageDictionay);
            }

            // Runs in Loaded, after layout, so the viewbox has an ActualWidth to scale by.
            Size virtualScreenSize = new Size();
            virtualScreenSize.Width = SystemParameters.FullPrimaryScreenWidth;
            virtualScreenSize.Height = SystemParameters.FullPrimaryScreenHeight;
            virtualScreenSize = get_real_screen_size(virtualScreenSize);
            StickControlWindow.Height = virtualScreenSize.Height;
            StickControlWindow.Width = virtualScreenSize.Width;

            // Running DispatcherTimers are held by the dispatcher, so the local variables going
            // out of scope does not stop them.
            System.Windows.Threading.DispatcherTimer timerAlive = new System.Windows.Threading.DispatcherTimer();
            System.Windows.Threading.DispatcherTimer timerShadow = new System.Windows.Threading.DispatcherTimer();
            timerAlive.Interval = TimeSpan.FromMilliseconds(100);
            timerShadow.Interval = TimeSpan.FromMilliseconds(50);
            timerAlive.Tick += new EventHandler(timer_Alive);
            timerShadow.Tick += new EventHandler(timer_Shadow);
            timerAlive.Start();
            timerShadow.Start();
        }

        #endregion

        #region 公用方法區

        //获取实际屏幕的尺寸 根据实际的viewbox的大小 来计算真实的坐标转换
        public static Size get_real_screen_size(Size virtual_size)
        {
            // Requires the application's main window to be a MainWindow. The scale is the viewbox
            // size against a fixed 1366 x 768; for example, a viewbox 683 wide gives 0.5, so a
            // 1920-wide screen maps to 960.
            MainWindow main_win = Application.Current.MainWindow as MainWindow;
            double scale_x = main_win.MainWindowViewbox.ActualWidth / 1366;
            double scale_y = main_win.MainWindowViewbox.ActualHeight / 768;
            return new Size
            {
                Width = virtual_size.Width * scale_x,
                Height = virtual_size.Height * scale_y,
            };
        }
        #endregion

        #region 快捷運動方法區

        private void btnLowLinUp_Click(object sender, RoutedEventArgs e)
        {
            // Every arrow handler follows this pattern on the shared nfi: read the selected value,
            // stop at a range limit, build the stepped text, then replace index 4. With
            // NumberDecimalDigits = 1 the "N" format gives one decimal, e.g. 1 becomes "1.0".
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbLowStepLinItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbLowStepLin.SelectedValue, nfi);
            // The low step rises by 0.1 while below 1, so 0.9 becomes 1.0 and a further click does
            // nothing.
            if (regValue >= 1)
                return;
            // Math.Round to one decimal removes float drift, so 0.3f + 0.1 shows as "0.4" and not
            // "0.39999". The format object nfi is built from a fresh NumberFormatInfo, so "." is
            // the separator whatever the machine culture is; the item texts are read back with it.
            cbLowStepLinItem.Content = Math.Round(regValue + 0.1, 1).ToString("N", nfi);
            // Index 4 is the single slot for a stepped value and is reused on each click. Removing
            // the selected item leaves the box without a selection and fires SelectionChanged;
            // bComboReg makes the handlers skip that event.
            if (cbLowStepLin.Items.Count > 4)
            {
                bComboReg = true;
                cbLowStepLin.Items.RemoveAt(4);
            }
            cbLowStepLin.Items.Add(cbLowStepLinItem);
            bComboReg = false;
            // Runs after bComboReg is cleared, so selecting the new item fires SelectionChanged
            // and sends the updated "12:" message.
            cbLowStepLin.SelectedIndex = 4;
        }

        private void btnLowLinDn_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbLowStepLinItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbLowStepLin.SelectedValue, nfi);
            // The low step falls by 0.1 to a floor of 0.1, so 0.2 becomes 0.1 and then stops;
            // parsing "0.1" gives exactly 0.1f, so the <= test holds.
            if (regValue <= 0.1f)
                return;
            cbLowStepLinItem.Content = Math.Round(regValue - 0.1, 1).ToString("N", nfi);
            if (cbLowStepLin.Items.Count>4)
            {
                bComboReg = true;
                cbLowStepLin.Items.RemoveAt(4);
            }
            cbLowStepLin.Items.Add(cbLowStepLinItem);
            bComboReg = false;
            cbLowStepLin.SelectedIndex=4;
        }

        private void btnHighLinUp_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbHighStepLinItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbHighStepLin.SelectedValue, nfi);
            // The high step goes up in 0.5 steps to 5, so 4.5 becomes 5.0.
            if (regValue >= 5)
                return;
            cbHighStepLinItem.Content = Math.Round(regValue + 0.5, 1).ToString("N", nfi);
            if (cbHighStepLin.Items.Count > 4)
            {
                bComboReg = true;
                cbHighStepLin.Items.RemoveAt(4);
            }
            cbHighStepLin.Items.Add(cbHighStepLinItem);
            bComboReg = false;
            cbHighStepLin.SelectedIndex = 4;
        }

        private void btnHighLinDn_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbHighStepLinItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbHighStepLin.SelectedValue, nfi);
            // The high step goes down in 0.5 steps to 1, so 1.5 becomes 1.0.
            if (regValue <= 1)
                return;
            cbHighStepLinItem.Content = Math.Round(regValue - 0.5, 1).ToString("N", nfi);
            if (cbHighStepLin.Items.Count > 4)
            {
                bComboReg = true;
                cbHighStepLin.Items.RemoveAt(4);
            }
            cbHighStepLin.Items.Add(cbHighStepLinItem);
            bComboReg = false;
            cbHighStepLin.SelectedIndex = 4;
        }
       
        private void btnDisLinUp_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbDisStepLinItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbDisStepLin.SelectedValue, nfi);
            // The linear distance step goes up in 0.5 steps while below 5.
            if (regValue >= 5)
                return;
            cbDisStepLinItem.Content = Math.Round(regValue + 0.5, 1).ToString("N", nfi);
            if (cbDisStepLin.Items.Count > 4)
            {
                bComboReg = true;
                cbDisStepLin.Items.RemoveAt(4);
            }
            cbDisStepLin.Items.Add(cbDisStepLinItem);
            bComboReg = false;
            cbDisStepLin.SelectedIndex = 4;
        }

        private void btnDisLinDn_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbDisStepLinItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbDisStepLin.SelectedValue, nfi);
            // The linear distance step goes down in 0.5 steps while above 0, so 0.5 becomes 0.0.
            if (regValue <= 0)
                return;
            cbDisStepLinItem.Content = Math.Round(regValue - 0.5, 1).ToString("N", nfi);
            if (cbDisStepLin.Items.Count > 4)
            {
                bComboReg = true;
                cbDisStepLin.Items.RemoveAt(4);
            }
            cbDisStepLin.Items.Add(cbDisStepLinItem);
            bComboReg = false;
            cbDisStepLin.SelectedIndex = 4;
        }

        private void btnLowRotUp_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbLowStepRotItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbLowStepRot.SelectedValue, nfi);
            // Same 0.1 step and limit of 1 as the linear low step.
            if (regValue >= 1)
                return;
            cbLowStepRotItem.Content = Math.Round(regValue + 0.1, 1).ToString("N", nfi);
            if (cbLowStepRot.Items.Count > 4)
            {
                bComboReg = true;
                cbLowStepRot.Items.RemoveAt(4);
            }
            cbLowStepRot.Items.Add(cbLowStepRotItem);
            bComboReg = false;
            cbLowStepRot.SelectedIndex = 4;
        }

        private void btnLowRotDn_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbLowStepRotItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbLowStepRot.SelectedValue, nfi);
            // Same 0.1 floor as the linear low step.
            if (regValue <= 0.1f)
                return;
            cbLowStepRotItem.Content = Math.Round(regValue - 0.1, 1).ToString("N", nfi);
            if (cbLowStepRot.Items.Count > 4)
            {
                bComboReg = true;
                cbLowStepRot.Items.RemoveAt(4);
            }
            cbLowStepRot.Items.Add(cbLowStepRotItem);
            bComboReg = false;
            cbLowStepRot.SelectedIndex = 4;
        }

        private void btnHighRotUp_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbHighStepRotItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbHighStepRot.SelectedValue, nfi);
            // Same 0.5 step and limit of 5 as the linear high step.
            if (regValue >= 5)
                return;
            cbHighStepRotItem.Content = Math.Round(regValue + 0.5, 1).ToString("N", nfi);
            if (cbHighStepRot.Items.Count > 4)
            {
                bComboReg = true;
                cbHighStepRot.Items.RemoveAt(4);
            }
            cbHighStepRot.Items.Add(cbHighStepRotItem);
            bComboReg = false;
            cbHighStepRot.SelectedIndex = 4;
        }

        private void btnHighRotDn_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbHighStepRotItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbHighStepRot.SelectedValue, nfi);
            // Same 0.5 step and floor of 1 as the linear high step.
            if (regValue <= 1)
                return;
            cbHighStepRotItem.Content = Math.Round(regValue - 0.5, 1).ToString("N", nfi);
            if (cbHighStepRot.Items.Count > 4)
            {
                bComboReg = true;
                cbHighStepRot.Items.RemoveAt(4);
            }
            cbHighStepRot.Items.Add(cbHighStepRotItem);
            bComboReg = false;
            cbHighStepRot.SelectedIndex = 4;
        }

        private void btnDisRotUp_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbDisStepRotItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbDisStepRot.SelectedValue, nfi);
            // The rotation distance step moves by whole units, so 4 becomes 5.0 and 5 stops it.
            if (regValue >= 5)
                return;
            cbDisStepRotItem.Content = Math.Round(regValue + 1, 1).ToString("N", nfi);
            if (cbDisStepRot.Items.Count > 4)
            {
                bComboReg = true;
                cbDisStepRot.Items.RemoveAt(4);
            }
            cbDisStepRot.Items.Add(cbDisStepRotItem);
            bComboReg = false;
            cbDisStepRot.SelectedIndex = 4;
        }

        private void btnDisRotDn_Click(object sender, RoutedEventArgs e)
        {
            nfi.NumberDecimalDigits = 1;
            ComboBoxItem cbDisStepRotItem = new ComboBoxItem();
            float regValue = Convert.ToSingle(cbDisStepRot.SelectedValue, nfi);
            // Goes down by 1 while above 0, so 1 becomes 0.0.
            if (regValue <= 0)
                return;
            cbDisStepRotItem.Content = Math.Round(regValue - 1, 1).ToString("N", nfi);
            if (cbDisStepRot.Items.Count > 4)
            {
                bComboReg = true;
                cbDisStepRot.Items.RemoveAt(4);
            }
            cbDisStepRot.Items.Add(cbDisStepRotItem);
            bComboReg = false;
            cbDisStepRot.SelectedIndex = 4;
        }

        private void cbLowStepLin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Communicate CommWrite = new Communicate();

            
            // Every step box sends the same message with all six current values, so changing one
            // box also resends the other five. Nothing is sent once the alive thread has ended, or
            // while an arrow handler is removing an item.
            if (TMQuickControlAlive.IsAlive && bComboReg==false) 
            {
                CommWrite.CommUIStaticWrite("12:" +
                    cbLowStepLin.SelectedValue.ToString() + "," +
                    cbHighStepLin.SelectedValue.ToString() + "," +
                    cbDisStepLin.SelectedValue.ToString() + "," +
                    cbLowStepRot.SelectedValue.ToString() + "," +
                    cbHighStepRot.SelectedValue.ToString() + "," +
                    cbDisStepRot.SelectedValue.ToString());
            }
        }

        private void cbHighStepLin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Communicate CommWrite = new Communicate();


            // Same send as cbLowStepLin_SelectionChanged.
            if (TMQuickControlAlive.IsAlive && bComboReg == false)
            {
                CommWrite.CommUIStaticWrite("12:" +
                    cbLowStepLin.SelectedValue.ToString() + "," +
                    cbHighStepLin.SelectedValue.ToString() + "," +
                    cbDisStepLin.SelectedValue.ToString() + "," +
                    cbLowStepRot.SelectedValue.ToString() + "," +
                    cbHighStepRot.SelectedValue.ToString() + "," +
                    cbDisStepRot.SelectedValue.ToString());
            }
        }

        private void cbDisStepLin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Communicate CommWrite = new Communicate();


            // Same send as cbLowStepLin_SelectionChanged.
            if (TMQuickControlAlive.IsAlive && bComboReg == false)
            {
                CommWrite.CommUIStaticWrite("12:" +
                    cbLowStepLin.SelectedValue.ToString() + "," +
                    cbHighStepLin.SelectedValue.ToString() + "," +
                    cbDisStepLin.SelectedValue.ToString() + "," +
                    cbLowStepRot.SelectedValue.ToString() + "," +
                    cbHighStepRot.SelectedValue.ToString() + "," +
                    cbDisStepRot.SelectedValue.ToString());
            }
        }

        private void cbLowStepRot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Communicate CommWrite = new Communicate();


            // Same send as cbLowStepLin_SelectionChanged.
            if (TMQuickControlAlive.IsAlive && bComboReg == false)
            {
                CommWrite.CommUIStaticWrite("12:" +
                    cbLowStepLin.SelectedValue.ToString() + "," +
                    cbHighStepLin.SelectedValue.ToString() + "," +
                    cbDisStepLin.SelectedValue.ToString() + "," +
                    cbLowStepRot.SelectedValue.ToString() + "," +
                    cbHighStepRot.SelectedValue.ToString() + "," +
                    cbDisStepRot.SelectedValue.ToString());
            }
        }

        private void cbHighStepRot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Communicate CommWrite = new Communicate();


            // Same send as cbLowStepLin_SelectionChanged.
            if (TMQuickControlAlive.IsAlive && bComboReg == false)
            {
                CommWrite.CommUIStaticWrite("12:" +
                    cbLowStepLin.SelectedValue.ToString() + "," +
                    cbHighStepLin.SelectedValue.ToString() + "," +
                    cbDisStepLin.SelectedValue.ToString() + "," +
                    cbLowStepRot.SelectedValue.ToString() + "," +
                    cbHighStepRot.SelectedValue.ToString() + "," +
                    cbDisStepRot.SelectedValue.ToString());
            }
        }

        private void cbDisStepRot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Communicate CommWrite = new Communicate();


            // Same send as cbLowStepLin_SelectionChanged.
            if (TMQuickControlAlive.IsAlive && bComboReg == false)
            {
                CommWrite.CommUIStaticWrite("12:" +
                    cbLowStepLin.SelectedValue.ToString() + "," +
                    cbHighStepLin.SelectedValue.ToString() + "," +
                    cbDisStepLin.SelectedValue.ToString() + "," +
                    cbLowStepRot.SelectedValue.ToString() + "," +
                    cbHighStepRot.SelectedValue.ToString() + "," +
                    cbDisStepRot.SelectedValue.ToString());
            }
        }

        private void ckDongle_Click(object sender, RoutedEventArgs e)
        {
            // Checking shows the joystick button; unchecking leaves it as it is.
            if (ckDongle.IsChecked == true)
                btnJoyStick.Visibility = Visibility.Visible;
        }

        private void ckLight_Click(object sender, RoutedEventArgs e)
        {
            Communicate CommWrite = new Communicate();
            // A nullable bool prints "True" or "False", or an empty string when it is
            // indeterminate.
            CommWrite.CommUIStaticWrite("13:" + ckLight.IsChecked.ToString());
        }

        private void rbBaseMove_Checked(object sender, RoutedEventArgs e)
        {
            Communicate CommWrite = new Communicate();
            // Also raised when InitialCheck sets the radio button, not only on user clicks.
            CommWrite.CommUIStaticWrite("14:Base");
        }

        private void rbToolMove_Checked(object sender, RoutedEventArgs e)
        {
            Communicate CommWrite = new Communicate();
            CommWrite.CommUIStaticWrite("14:Tool");
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help overlay is shown here and collapsed again by btnCancel_Click.
            StickMoveHelp.Visibility=Visibility.Visible;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            StickMoveHelp.Visibility=Visibility.Collapsed;
        }

        #endregion
    }
}
