/*
 * Implements a month-view calendar control: a grid of day labels showing the selected month,
 * padded with trailing days of the previous month and leading days of the next, plus a month menu,
 * a year menu and keyboard navigation. Every change of date, from buttons, menus, clicks or keys,
 * goes through the SelectedDate setter, which redraws the grid through SetupMonthDisplay.
 * SetupMonthDisplay keeps two circle adorners, one for today and one for the selected day, and
 * swaps them on each redraw. The month and year context menus copy the font and brush values when
 * they are built, so they are rebuilt whenever those values or the year change.
 */
namespace PrintEngine.UI.Common {
    /// <summary>
    /// Interaction logic for DatePicker.xaml
    /// </summary>
    public partial class DatePicker : System.Windows.Controls.UserControl {
        /// <summary>
        /// The default is DateTime.Today as evaluated once, when the static field is initialised,
        /// not on each read; the constructor assigns today again through the CLR setter so that the
        /// grid is drawn.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedDateProperty =
            System.Windows.DependencyProperty.Register("SelectedDate",
                                                       typeof(System.DateTime),
                                                       typeof(DatePicker),
                                                       new System.Windows.UIPropertyMetadata(System.DateTime.Today));

        /// <summary>
        /// Inclusive year bounds used by the year up-down in the year menu and by the wrap-around
        /// of the unmodified arrow keys in KeyPress.
        /// </summary>
        private System.Int32 m_minYear = 1980;
        private System.Int32 m_maxYear = 2099;
        private System.Windows.Controls.ContextMenu m_monthContextMenu;
        private System.Windows.Controls.ContextMenu m_yearContextMenu;
        private System.Windows.Documents.AdornerLayer m_adornerLayer;
        /// <summary>
        /// Circle drawn around the label holding today's date; it is kept only while the displayed
        /// month is the current month.
        /// </summary>
        private PrintEngine.UI.Common.CircleAdorner m_todayAdorner;
        /// <summary>
        /// Circle drawn around the label holding the selected day; it is replaced on every redraw.
        /// </summary>
        private PrintEngine.UI.Common.CircleAdorner m_selectedAdorner;
        /// <summary>
        /// Foreground used for the days of the previous and next months that fill the grid around
        /// the displayed month.
        /// </summary>
        private System.Windows.Media.Brush m_foregroundPrePostMonth;
        private System.Windows.Media.Brush m_foregroundContextMenus = System.Windows.Media.Brushes.Black;
        private System.Windows.Media.Brush m_backgroundContextMenus = System.Windows.Media.Brushes.White;
        private System.Windows.Media.SolidColorBrush m_highlightBrush;
        private System.Windows.Media.Brush m_todayBrush;
        private System.Windows.Media.Brush m_foregroundMonthYear;
        private System.Windows.Media.Brush m_backgroundMonthYear;

        /// <summary>
        /// Signature of DateChanged; newDate is the date that has just been assigned to
        /// SelectedDate.
        /// </summary>
        public delegate void DateChangedEventHandler(System.Object sender, System.DateTime newDate);
        /// <summary>
        /// Raised only from DateClick in this class, after a click on a day label; menu, button and
        /// keyboard navigation change SelectedDate without raising it.
        /// </summary>
        public event DateChangedEventHandler DateChanged;

        public DatePicker() {
            // Must run first, because every following step reads named elements such as TodayRect
            // and DateGrid.
            InitializeComponent();

            // The brushes and the adorner layer are set before SelectedDate is assigned, because
            // that assignment triggers the first SetupMonthDisplay, which reads the brushes and
            // adds adorners to the layer.
            m_foregroundPrePostMonth = System.Windows.Media.Brushes.Silver;
            m_highlightBrush = System.Windows.Media.Brushes.Blue;
            m_todayBrush = System.Windows.Media.Brushes.Red;
            this.TodayRect.Fill = m_todayBrush;
            m_adornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this.DateGrid);

            // The year menu reads SelectedDate.Year for its initial value; at this point that is
            // the property default.
            this.SetupMonthContextMenu();
            this.SetupYearContextMenu();

            // Goes through the CLR setter rather than SetValue, so the grid is drawn for the first
            // time here.
            this.SelectedDate = System.DateTime.Today;
        }

        /// <summary>
        /// CLR wrapper over SelectedDateProperty.
        /// </summary>
        public System.DateTime SelectedDate {
            get { return (System.DateTime)this.GetValue(SelectedDateProperty); }
            set {
                // The redraw lives in this setter, so the grid is refreshed when the date is set
                // through this property.
                this.SetValue(SelectedDateProperty, value);
                this.SetupMonthDisplay(value);
            }
        }

        /// <summary>
        /// Context menus copy brushes into their items when built, so both menus are rebuilt to
        /// apply the new value.
        /// </summary>
        public System.Windows.Media.Brush ForegroundContextMenus {
            get { return m_foregroundContextMenus; }
            set {
                m_foregroundContextMenus = value;
                this.SetupMonthContextMenu();
                this.SetupYearContextMenu();
            }
        }

        public System.Windows.Media.Brush BackgroundContextMenus {
            get { return m_backgroundContextMenus; }
            set {
                m_backgroundContextMenus = value;
                this.SetupMonthContextMenu();
                this.SetupYearContextMenu();
            }
        }

        /// <summary>
        /// The redraw re-applies this brush to the filler days of the adjacent months.
        /// </summary>
        public System.Windows.Media.Brush ForegroundPrePostMonth {
            get { return m_foregroundPrePostMonth; }
            set {
                m_foregroundPrePostMonth = value;
                this.SetupMonthDisplay(this.SelectedDate);
            }
        }

        /// <summary>
        /// Adorners take the brush value when created, so the grid is redrawn to recreate the
        /// selected-day circle with it.
        /// </summary>
        public System.Windows.Media.SolidColorBrush HighlightBrush {
            get { return m_highlightBrush; }
            set {
                m_highlightBrush = value;
                this.SetupMonthDisplay(this.SelectedDate);
            }
        }

        /// <summary>
        /// Updates the current today circle and the today marker directly, then redraws so the
        /// today label's foreground also takes the new brush.
        /// </summary>
        public System.Windows.Media.Brush TodayBrush {
            get { return m_todayBrush; }
            set {
                m_todayBrush = value;
                m_todayAdorner.BorderBrush = m_todayBrush;
                this.TodayRect.Fill = m_todayBrush;
                this.SetupMonthDisplay(this.SelectedDate);
            }
        }

        /// <summary>
        /// Only the month and year labels use this brush, so no redraw is needed.
        /// </summary>
        public System.Windows.Media.Brush ForegroundMonthYear {
            get { return m_foregroundMonthYear; }
            set {
                m_foregroundMonthYear = value;
                this.MonthLabel.Foreground = m_foregroundMonthYear;
                this.YearLabel.Foreground = m_foregroundMonthYear;
            }
        }

        public System.Windows.Media.Brush BackgroundMonthYear {
            get { return m_backgroundMonthYear; }
            set {
                m_backgroundMonthYear = value;
                this.MonthYearLabelPanel.Background = m_backgroundMonthYear;
            }
        }

        /// <summary>
        /// Copies nothing; the null check skips the call when no handler is attached.
        /// </summary>
        protected virtual void RaiseDateChangedEvent(System.DateTime dt) {
            if (this.DateChanged != null) {
                this.DateChanged(this, dt);
            }
        }

        /// <summary>
        /// Day labels and menu items hold copies of Foreground and the font values, so changes to
        /// those inherited properties are pushed out here.
        /// </summary>
        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);

            if (e.Property == System.Windows.Controls.Control.ForegroundProperty) {
                // The cast yields null if the new value is not a Brush.
                this.TodayLabel.Foreground = e.NewValue as System.Windows.Media.Brush;
                // SetupMonthDisplay assigns this.Foreground to each day label, so a redraw is how
                // the new foreground reaches them.
                this.SetupMonthDisplay(this.SelectedDate);
            } else {
                if ((e.Property == System.Windows.Controls.Control.FontFamilyProperty) ||
                    (e.Property == System.Windows.Controls.Control.FontSizeProperty) ||
                    (e.Property == System.Windows.Controls.Control.FontStretchProperty) ||
                    (e.Property == System.Windows.Controls.Control.FontStyleProperty) ||
                    (e.Property == System.Windows.Controls.Control.FontWeightProperty)) {
                    // Menu items and the year label copy the five font properties when built, so
                    // any font change rebuilds both menus.
                    this.SetupMonthContextMenu();
                    this.SetupYearContextMenu();
                }
            }
        }

        /// <summary>
        /// Fills DateGrid, whose first seven children are the weekday header and whose remaining
        /// children are the day cells in row order, starting on Sunday. A day of the displayed
        /// month sits at index 7 + DayOfWeek of the first of the month + (day - 1).
        /// </summary>
        private void SetupMonthDisplay(System.DateTime selectedDate) {
            System.DateTime dt = selectedDate;
            System.DateTime now = System.DateTime.Today;
            this.YearLabel.Content = dt.Year.ToString();
            this.MonthLabel.Content = dt.ToString("MMMM");
            this.TodayLabel.Content = now.ToShortDateString();

            // clear all of the labels
            for (System.Int32 i = 0; i < this.DateGrid.Children.Count; i++) {
                // Every child of DateGrid must be a Label, or this cast throws; the reset also
                // clears colours left by the previous month.
                System.Windows.Controls.Label dayLabel = (System.Windows.Controls.Label)this.DateGrid.Children[i];
                dayLabel.Foreground = this.Foreground;
                dayLabel.Background = System.Windows.Media.Brushes.Transparent;
            }

            // setup the header row (labels for days of the week)
            System.String dayName = "";
            for (System.Int32 i = 0; i < 7; i++) {
                // DayNames starts at Sunday, which matches the DayOfWeek numbering (Sunday = 0)
                // used for the cell positions below; each name is cut to its first three
                // characters.
                dayName = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[i];
                dayName = dayName.Substring(0, 3);
                System.Windows.Controls.Label dayLabel = (System.Windows.Controls.Label)this.DateGrid.Children[i];
                dayLabel.Content = dayName;
            }

            // previousDay becomes the length of the month before the displayed one, with January
            // wrapping to December of the previous year, so the filler cells can count down from
            // it.
            System.DateTime firstDateOfMonth = new System.DateTime(dt.Year, dt.Month, 1);
            System.Int32 previousDay = 0;

            if (dt.Month == 1) {
                previousDay = System.DateTime.DaysInMonth(dt.Year - 1, 12);
            } else {
                previousDay = System.DateTime.DaysInMonth(dt.Year, dt.Month - 1);
            }

            // Index of the last filler cell before the first of the month. Example: if the first
            // is a Wednesday (3), day starts at 9, so cells 9, 8 and 7 get 31, 30 and 29 after a
            // 31-day month; if the first is a Sunday (0), day starts at 6 and no filler is
            // written.
            System.Int32 day = ((System.Int32)firstDateOfMonth.DayOfWeek) + 6;

            while (day >= 7) {
                System.Windows.Controls.Label dayLabel = (System.Windows.Controls.Label)this.DateGrid.Children[day];
                dayLabel.Content = System.Convert.ToString(previousDay);
                dayLabel.Foreground = m_foregroundPrePostMonth;
                previousDay--;
                day--;
            }

            day = 1;
            System.Boolean foundToday = false;
            bool endOfMonth = false;

            // Starts at the cell of the first of the month and writes day numbers to the last
            // cell; once the month's days run out, day restarts at 1 and the rest of the grid
            // holds the next month. Example: first on a Wednesday in a 30-day month gives cells 10
            // to 39 for the month and 40 onward for the next.
            for (System.Int32 i = ((System.Int32)firstDateOfMonth.DayOfWeek) + 7; i < this.DateGrid.Children.Count; i++) {
                System.Windows.Controls.Label dayLabel = (System.Windows.Controls.Label)this.DateGrid.Children[i];
                dayLabel.Content = System.Convert.ToString(day);

                // Matches today only while the displayed month and year are the current ones;
                // foundToday stops a second match once the numbers restart for the next month.
                if ((dt.Month == now.Month) && (dt.Year == now.Year) && (foundToday == false) && (day == now.Day)) {
                    dayLabel.Foreground = m_todayBrush;

                    // The old today adorner is taken off the layer and a new one is made for the
                    // label that now holds today.
                    if (m_todayAdorner != null) {
                        // The old today circle must be removed before a new one is created for
                        // this label, or two circles would stay on the layer.
                        m_adornerLayer.Remove(m_todayAdorner);
                    }
                    m_todayAdorner = new CircleAdorner(dayLabel);
                    m_todayAdorner.BorderBrush = m_todayBrush;
                    m_todayAdorner.BorderWidth = 1.5;
                    m_adornerLayer.Add(m_todayAdorner);

                    // When today is also the selected day, the label gets both circles: the
                    // thinner today circle and the wider highlight circle.
                    if (day == selectedDate.Day) {
                        if (m_selectedAdorner != null) {
                            m_adornerLayer.Remove(m_selectedAdorner);
                        }
                        m_selectedAdorner = new CircleAdorner(dayLabel);
                        m_selectedAdorner.BorderBrush = m_highlightBrush;
                        m_selectedAdorner.BorderWidth = 2;
                        m_adornerLayer.Add(m_selectedAdorner);
                    }
                    // Set after the first match so no later cell is treated as today.
                    foundToday = true;
                } else {
                    // endOfMonth keeps the same day number in the next month's cells from being
                    // taken for the selected day. dt.Day always lies within the displayed month,
                    // so the selected circle is recreated on each redraw.
                    if ((day == dt.Day) && (endOfMonth == false)) {
                        dayLabel.Foreground = this.Foreground;
                        if (day == selectedDate.Day) {
                            if (m_selectedAdorner != null) {
                                m_adornerLayer.Remove(m_selectedAdorner);
                            }
                            m_selectedAdorner = new CircleAdorner(dayLabel);
                            m_selectedAdorner.BorderBrush = m_highlightBrush;
                            m_selectedAdorner.BorderWidth = 2;
                            m_adornerLayer.Add(m_selectedAdorner);
                        }
                    } else {
                        dayLabel.Foreground = this.Foreground;
                    }
                }

                // Cells after the month's last day get the filler foreground, overriding what the
                // branches above set.
                if (endOfMonth == true) {
                    dayLabel.Foreground = m_foregroundPrePostMonth;
                }

                day++;

                // Example: in a 30-day month, after day 30 is written day becomes 31, so it
                // restarts at 1 and endOfMonth is set for all later cells.
                if (day > System.DateTime.DaysInMonth(dt.Year, dt.Month)) {
                    day = 1;
                    endOfMonth = true;
                }
            }

            // When the displayed month is not the current one, no cell took the today circle, so
            // the one left from an earlier redraw is taken off the layer.
            if ((dt.Month != now.Month) || (dt.Year != now.Year)) {
                if (m_todayAdorner != null) {
                    m_adornerLayer.Remove(m_todayAdorner);
                }
            }
        }

        /// <summary>
        /// Builds a fresh month menu with one item per month, in calendar order, which
        /// MonthLabel_MouseUp relies on when it ticks the current month. Each item copies the menu
        /// brushes and the control's font values at build time.
        /// </summary>
        private void SetupMonthContextMenu() {
            m_monthContextMenu = new System.Windows.Controls.ContextMenu();
            m_monthContextMenu.Background = m_backgroundContextMenus;
            this.MonthLabel.ContextMenu = m_monthContextMenu;
            // Opens the menu on a mouse-up over the month label.
            this.MonthLabel.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.MonthLabel_MouseUp);

            System.String month = "";

            for (System.Int32 i = 0; i < 12; i++) {
                // MonthNames of the current culture; only the first twelve entries are used.
                month = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthNames[i];

                System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
                menuItem.Header = month;
                menuItem.Foreground = m_foregroundContextMenus;
                menuItem.FontFamily = this.FontFamily;
                menuItem.FontSize = this.FontSize;
                menuItem.FontStretch = this.FontStretch;
                menuItem.FontStyle = this.FontStyle;
                menuItem.FontWeight = this.FontWeight;

                m_monthContextMenu.Items.Add(menuItem);
                // A click on any item is handled by MonthListSelect, which parses the item's
                // header back into a month.
                menuItem.Click += new System.Windows.RoutedEventHandler(this.MonthListSelect);
            }
        }

        /// <summary>
        /// Builds a fresh year menu holding a single item: a label bound to the value of a
        /// NumericUpDown limited to m_minYear..m_maxYear, so the label shows the year as it is
        /// stepped. The up-down is initialised from SelectedDate.Year, so callers rebuild this menu
        /// after any change of year.
        /// </summary>
        private void SetupYearContextMenu() {
            m_yearContextMenu = new System.Windows.Controls.ContextMenu();
            this.YearLabel.ContextMenu = m_yearContextMenu;
            this.YearLabel.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.YearLabel_MouseUp);

            System.Windows.Controls.StackPanel yearStackPanel = new System.Windows.Controls.StackPanel();
            yearStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            // Black strip behind the label and the up-down; only the label takes the configurable
            // context-menu brushes.
            yearStackPanel.Background = System.Windows.Media.Brushes.Black;

            PrintEngine.UI.Common.NumericUpDown yearUpDown = new PrintEngine.UI.Common.NumericUpDown();
            yearUpDown.MinValue = m_minYear;
            yearUpDown.MaxValue = m_maxYear;

            System.Windows.Controls.Label stringLabel = new System.Windows.Controls.Label();
            stringLabel.Padding = new System.Windows.Thickness(5, 5, 5, 5);
            stringLabel.BorderThickness = new System.Windows.Thickness(0, 0, 0, 0);
            stringLabel.Background = m_backgroundContextMenus;
            stringLabel.Foreground = m_foregroundContextMenus;
            stringLabel.FontFamily = this.FontFamily;
            stringLabel.FontSize = this.FontSize;
            stringLabel.FontStretch = this.FontStretch;
            stringLabel.FontStyle = this.FontStyle;
            stringLabel.FontWeight = this.FontWeight;

            System.Windows.Data.Binding numberBinding = new System.Windows.Data.Binding();
            numberBinding.Source = yearUpDown;
            // Binds to the up-down's ValueProperty, so the label's content follows each change of
            // its value.
            numberBinding.Path = new System.Windows.PropertyPath(PrintEngine.UI.Common.NumericUpDown.ValueProperty);
            numberBinding.Mode = System.Windows.Data.BindingMode.Default;

            stringLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, numberBinding);

            yearStackPanel.Children.Add(stringLabel);
            yearStackPanel.Children.Add(yearUpDown);

            System.Windows.Controls.MenuItem yearMenuItem = new System.Windows.Controls.MenuItem();
            yearMenuItem.Header = yearStackPanel;
            // Looks up the style by key in this control's resources; the lookup yields null if the
            // key is absent.
            yearMenuItem.Style = (System.Windows.Style)this.Resources["MenuItemStyle_Tight"];

            m_yearContextMenu.Items.Add(yearMenuItem);
            m_yearContextMenu.Padding = new System.Windows.Thickness(0, 0, 0, 0);

            // The value is assigned before ValueChanged is subscribed, so setting the initial year
            // does not call YearSelect.
            yearUpDown.Value = this.SelectedDate.Year;
            yearUpDown.ValueChanged += new PrintEngine.UI.Common.NumericUpDown.ValueChangedEventHandler(this.YearSelect);
        }

        /// <summary>
        /// Rebuilds a date from the clicked item's month name and the current year, then keeps the
        /// day if it exists in that month or clamps it to the month's last day.
        /// </summary>
        private void MonthListSelect(System.Object sender, System.EventArgs e) {
            System.Windows.Controls.MenuItem menuItem = (System.Windows.Controls.MenuItem)sender;
            System.String dateString = System.String.Format("{0} {1} {2}", menuItem.Header.ToString(), 1, this.SelectedDate.Year);
            // A null provider makes ParseExact use the current culture, the same one that produced
            // the month names, so the header parses back to its month.
            System.DateTime dt = System.DateTime.ParseExact(dateString, "MMMM d yyyy", null);

            System.Int32 daysInMonth = System.DateTime.DaysInMonth(dt.Year, dt.Month);

            // Example: with 31 January 2020 selected and February chosen, DaysInMonth is 29, so
            // the new date is 29 February 2020.
            if (this.SelectedDate.Day <= daysInMonth) {
                this.SelectedDate = new System.DateTime(dt.Year, dt.Month, this.SelectedDate.Day);
            } else {
                this.SelectedDate = new System.DateTime(dt.Year, dt.Month, daysInMonth);
            }
        }

        /// <summary>
        /// Called whenever the year up-down's value changes; keeps month and day, clamping the day
        /// when the month is shorter in the new year. Example: 29 February 2020 with 2021 chosen
        /// becomes 28 February 2021.
        /// </summary>
        private void YearSelect(System.Object sender, System.Int32 year) {
            System.DateTime dt = new System.DateTime(year, this.SelectedDate.Month, 1);
            System.Int32 daysInMonth = System.DateTime.DaysInMonth(dt.Year, dt.Month);

            if (this.SelectedDate.Day <= daysInMonth) {
                this.SelectedDate = new System.DateTime(dt.Year, dt.Month, this.SelectedDate.Day);
            } else {
                this.SelectedDate = new System.DateTime(dt.Year, dt.Month, daysInMonth);
            }
        }

        /// <summary>
        /// Opens the month menu and ticks only the item whose position plus one equals the selected
        /// month.
        /// </summary>
        private void MonthLabel_MouseUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e) {
            m_monthContextMenu.IsOpen = true;

            for (System.Int32 i = 0; i < m_monthContextMenu.Items.Count; i++) {
                System.Windows.Controls.MenuItem item = (System.Windows.Controls.MenuItem)m_monthContextMenu.Items[i];

                if (this.SelectedDate.Month == (i + 1)) {
                    item.IsChecked = true;
                } else {
                    item.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Opens the year menu built by SetupYearContextMenu.
        /// </summary>
        private void YearLabel_MouseUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e) {
            m_yearContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Sets the date only; DateChanged is not raised here.
        /// </summary>
        private void TodayLabelClick(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.SelectedDate = System.DateTime.Today;
        }

        /// <summary>
        /// AddMonths clamps the day to the shorter month, for example 31 March 2020 becomes 29
        /// February 2020; the year menu is rebuilt only when the step crosses into another year.
        /// KeyPress also calls this for Shift or Ctrl plus Left.
        /// </summary>
        private void LeftButtonClicked(System.Object sender, System.Windows.RoutedEventArgs e) {
            System.DateTime dt = this.SelectedDate;
            this.SelectedDate = dt.AddMonths(-1);
            if (dt.Year != this.SelectedDate.Year) {
                this.SetupYearContextMenu();
            }
        }

        /// <summary>
        /// Same as LeftButtonClicked but one month forward, so 31 December 2020 becomes 31 January
        /// 2021 and the year menu is rebuilt.
        /// </summary>
        private void RightButtonClicked(System.Object sender, System.Windows.RoutedEventArgs e) {
            System.DateTime dt = this.SelectedDate;
            this.SelectedDate = dt.AddMonths(1);
            if (dt.Year != this.SelectedDate.Year) {
                this.SetupYearContextMenu();
            }
        }

        /// <summary>
        /// Handles a click on a date label. Determines which month to go to and raises the DateChanged event
        /// </summary>
        /// <param name="sender">label that was clicked</param>
        /// <param name="e"></param>
        private void DateClick(System.Object sender, System.Windows.RoutedEventArgs e) {
            // Finds the clicked label's index in DateGrid and compares it with the cell range of
            // the displayed month to decide whether the label belongs to the previous, the
            // displayed or the next month; the day number is then read back from the label's text.
            System.DateTime selectedDate = this.SelectedDate;
            System.Int32 month = 0;
            System.Int32 day = 0;
            System.Int32 year = 0;
            System.Int32 selYear = selectedDate.Year;
            System.Int32 selMonth = selectedDate.Month;
            System.Int32 selDay = selectedDate.Day;

            for (System.Int32 i = 0; i < this.DateGrid.Children.Count; i++) {
                if (sender == this.DateGrid.Children[i]) {
                    // Uses the same layout as SetupMonthDisplay: the displayed month occupies
                    // indices 7 + DayOfWeek of its first day up to that plus its day count, minus
                    // one.
                    System.DateTime firstDateOfMonth = new System.DateTime(selYear, selMonth, 1);

                    // clicked on a day from last month
                    if (i < (7 + ((System.Int32)firstDateOfMonth.DayOfWeek))) {
                        // Previous month, with January wrapping to December of the previous year.
                        if (selMonth == 1) {
                            month = 12;
                            year = selYear - 1;
                        } else {
                            month = selMonth - 1;
                            year = selYear;
                        }
                    } else if (i >= (7 + ((System.Int32)firstDateOfMonth.DayOfWeek) + System.DateTime.DaysInMonth(selYear, selMonth))) {
                        // Next month, with December wrapping to January of the following year.
                        if (selMonth == 12) {
                            month = 1;
                            year = selYear + 1;
                        } else {
                            month = selMonth + 1;
                            year = selYear;
                        }
                    } else {
                        month = selMonth;
                        year = selYear;
                    }
                }
            }

            System.Windows.Controls.Label dayLabel = (System.Windows.Controls.Label)sender;
            // The label's text is the day number written by SetupMonthDisplay.
            day = System.Convert.ToInt32(dayLabel.Content);

            System.DateTime selected = new System.DateTime(year, month, day);
            this.SelectedDate = selected;
            // The event is raised after SelectedDate is set, so handlers see the grid already
            // redrawn for the new date.
            this.RaiseDateChangedEvent(selected);
        }

        /// <summary>
        /// Handles the repeated keystrikes on the control. I.e. the keyboard shortcuts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyPress(System.Object sender, System.Windows.Input.KeyEventArgs e) {
            // Unmodified arrows step the date by one day (Left, Right) or one week (Up, Down),
            // crossing into adjacent months and years. Going back from January of m_minYear lands
            // in December of m_maxYear, and going forward from December of m_maxYear lands in
            // January of m_minYear. The year menu is rebuilt only in the branches that change the
            // year.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None) {
                if (e.Key == System.Windows.Input.Key.Left) {
                    if (this.SelectedDate.Day > 1) {
                        System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month, this.SelectedDate.Day - 1);
                        this.SelectedDate = newDate;
                        this.SetupMonthDisplay(this.SelectedDate);
                    } else {
                        if (this.SelectedDate.Month != 1) {
                            // From the first of a month Left moves to the last day of the previous
                            // month, for example 1 March 2021 becomes 28 February 2021.
                            System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month - 1, System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month - 1));
                            this.SelectedDate = newDate;
                            this.SetupMonthDisplay(this.SelectedDate);
                        } else {
                            if (this.SelectedDate.Year != m_minYear) {
                                System.DateTime newDate = new System.DateTime(this.SelectedDate.Year - 1, 12, System.DateTime.DaysInMonth(this.SelectedDate.Year - 1, 12));
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            } else {
                                System.DateTime newDate = new System.DateTime(m_maxYear, 12, System.DateTime.DaysInMonth(m_maxYear, 12));
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            }
                        }
                    }
                } else if (e.Key == System.Windows.Input.Key.Right) {
                    // From the last day of a month Right moves to the first of the next month.
                    if ((this.SelectedDate.Day + 1) <= System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month)) {
                        System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month, this.SelectedDate.Day + 1);
                        this.SelectedDate = newDate;
                        this.SetupMonthDisplay(this.SelectedDate);
                    } else {
                        if (this.SelectedDate.Month != 12) {
                            System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month + 1, 1);
                            this.SelectedDate = newDate;
                            this.SetupMonthDisplay(this.SelectedDate);
                        } else {
                            if (this.SelectedDate.Year != m_maxYear) {
                                System.DateTime newDate = new System.DateTime(this.SelectedDate.Year + 1, 1, 1);
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            } else {
                                System.DateTime newDate = new System.DateTime(m_minYear, 1, 1);
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            }
                        }
                    }
                } else if (e.Key == System.Windows.Input.Key.Up) {
                    if (this.SelectedDate.Day > 7) {
                        System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month, this.SelectedDate.Day - 7);
                        this.SelectedDate = newDate;
                        this.SetupMonthDisplay(this.SelectedDate);
                    } else {
                        if (this.SelectedDate.Month != 1) {
                            // Goes back one week into the previous month: its length minus (7 -
                            // day). Example: 3 March 2021 gives 28 - 4 = 24, so 24 February 2021.
                            System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month - 1, System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month - 1) - (7 - this.SelectedDate.Day));
                            this.SelectedDate = newDate;
                            this.SetupMonthDisplay(this.SelectedDate);
                        } else {
                            if (this.SelectedDate.Year != m_minYear) {
                                System.DateTime newDate = new System.DateTime(this.SelectedDate.Year - 1, 12, System.DateTime.DaysInMonth(this.SelectedDate.Year - 1, 12) - (7 - this.SelectedDate.Day));
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            } else {
                                // From the first week of January of m_minYear the week step wraps
                                // to the last week of December of m_maxYear.
                                System.DateTime newDate = new System.DateTime(m_maxYear, 12, System.DateTime.DaysInMonth(m_maxYear, 12) - (7 - this.SelectedDate.Day));
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            }
                        }
                    }
                } else if (e.Key == System.Windows.Input.Key.Down) {
                    if ((this.SelectedDate.Day + 7) <= System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month)) {
                        System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month, this.SelectedDate.Day + 7);
                        this.SelectedDate = newDate;
                        this.SetupMonthDisplay(this.SelectedDate);
                    } else {
                        if (this.SelectedDate.Month != 12) {
                            // Goes one week forward into the next month: (day + 7) minus the
                            // current month's length. Example: 28 January 2021 gives 35 - 31 = 4,
                            // so 4 February 2021.
                            System.DateTime newDate = new System.DateTime(this.SelectedDate.Year, this.SelectedDate.Month + 1, (this.SelectedDate.Day + 7) - System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month));
                            this.SelectedDate = newDate;
                            this.SetupMonthDisplay(this.SelectedDate);
                        } else {
                            if (this.SelectedDate.Year != m_maxYear) {
                                System.DateTime newDate = new System.DateTime(this.SelectedDate.Year + 1, 1, (this.SelectedDate.Day + 7) - System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month));
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            } else {
                                System.DateTime newDate = new System.DateTime(m_minYear, 1, (this.SelectedDate.Day + 7) - System.DateTime.DaysInMonth(this.SelectedDate.Year, this.SelectedDate.Month));
                                this.SelectedDate = newDate;
                                this.SetupMonthDisplay(this.SelectedDate);
                                this.SetupYearContextMenu();
                            }
                        }
                    }
                }
            } else {
                // Only Shift alone or Ctrl alone is handled here: Left and Right step a month
                // through the button handlers, and Up and Down step a year. Any other modifier
                // combination is ignored.
                if ((System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift) ||
                    (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)) {
                    if (e.Key == System.Windows.Input.Key.Left) {
                        this.LeftButtonClicked(sender, e);
                    } else if (e.Key == System.Windows.Input.Key.Right) {
                        this.RightButtonClicked(sender, e);
                    } else if (e.Key == System.Windows.Input.Key.Up) {
                        // AddYears clamps 29 February to 28 February in a non-leap year; the year
                        // menu is rebuilt because the year always changes here.
                        System.DateTime newDate = this.SelectedDate.AddYears(1);
                        this.SelectedDate = newDate;
                        this.SetupMonthDisplay(this.SelectedDate);
                        this.SetupYearContextMenu();
                    } else if (e.Key == System.Windows.Input.Key.Down) {
                        System.DateTime newDate = this.SelectedDate.AddYears(-1);
                        this.SelectedDate = newDate;
                        this.SetupMonthDisplay(this.SelectedDate);
                        this.SetupYearContextMenu();
                    }
                }
            }
        }

        /// <summary>
        /// Moves keyboard focus to the control itself after a click anywhere on it.
        /// </summary>
        private void UserControl_MouseUp(System.Object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.Focus();
        }

        /// <summary>
        /// Sends keyboard focus straight on to the control whenever one of the arrow buttons
        /// receives it.
        /// </summary>
        private void LeftRightButton_GotKeyboardFocus(System.Object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) {
            this.Focus();
        }

    }
}
