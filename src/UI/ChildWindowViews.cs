using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    // Makes the plain WinForms view of a child window: a plot for charts, a Button for an action button, labels and text
    // boxes for fields, labels and text, a DataGridView on the data grid's pivot table, a TrackBar for the slider, a
    // PictureBox for a graphic, the DDC controls, the pattern swatch; windows that hold results (ResultViews), the licensing
    // and hardware settings windows (SettingsViews) and tool windows (ToolView) have their own; any other window is shown
    // in a PropertyGrid.
    public static class ChildWindowViews
    {
        public static Control CreateView(ChildWindow window)
        {
            Control own = ResultViews.Create(window) ?? SettingsViews.Create(window) ?? ToolView.Create(window);
            if (own != null)
            {
                return own;
            }
            if (window is BaseChartWindow chart)
            {
                return new ChartPlotView(chart);
            }
            if (window is ActionButtonWindow button)
            {
                return ButtonView(button);
            }
            if (window is DataFieldWindow field)
            {
                return FieldView(field);
            }
            if (window is LabelWindow label)
            {
                var view = new Label { TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true };
                Follow(window, view, () => view.Text = label.ContentProp.TextContent);
                return view;
            }
            if (window is TextWindow text)
            {
                return TextView(text);
            }
            if (window is DatagridWindow grid)
            {
                var view = new DataGridView { ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells };
                view.DataBindingComplete += (s, e) => view.AutoResizeColumns(); // after each binding: a new table, a new filter
                Action update = () => view.DataSource = grid.DataGridProp.TableManager?.PivotTable?.DefaultView;
                Follow(window, view, update);
                Follow(grid.DataGridProp.TableManager, view, update);
                return view;
            }
            if (window is SliderWindow slider)
            {
                return SliderView(slider);
            }
            if (window is GraphicWindow graphic)
            {
                var view = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom };
                Follow(window, view, () => view.Image = graphic.ImageProp.WF_Image?.NativeImage as Image);
                return view;
            }
            if (window is DisplayDatagridWindow ddc)
            {
                return new DdcControlsView(ddc.ControlsList);
            }
            if (window is PatternWindow pattern)
            {
                return new PatternView(pattern);
            }
            return new PropertyGrid { SelectedObject = window, HelpVisible = false, ToolbarVisible = false };
        }

        // Runs update now and whenever the window reports a change (on the view's thread).
        public static void Follow(INotifyPropertyChanged source, Control view, Action update)
        {
            PropertyChangedEventHandler handler = (s, e) => RunOn(view, update);
            source.PropertyChanged += handler;
            view.Disposed += (s, e) => source.PropertyChanged -= handler;
            RunOn(view, update);
        }

        // Runs update on the view's thread (through the nearest made window: a hidden view has none), logging what it throws.
        internal static void RunOn(Control view, Action update)
        {
            Action safe = () =>
            {
                try { if (!view.IsDisposed) update(); }
                catch (Exception exc) { CalAppPlatform.AppLogger.WriteExceptionMessage(exc); }
            };
            if (view.IsDisposed) return;
            Control made = view;
            while (made != null && !made.IsHandleCreated) made = made.Parent;
            if (made != null && made.InvokeRequired) made.BeginInvoke(safe);
            else safe();
        }

        // Runs update now, when the logic property (visibility, enable condition) gets a new statement and when its
        // statement turns true or false.
        public static void FollowStatement(BoolLogicProperty logic, Control view, Action update)
        {
            FollowHeld(logic, () => logic.Statement, e => e.PropertyName == "IsTrue", view, update);
        }

        // Runs update now and whenever the source reports a change, and follows the object the source holds (looked up
        // again on each run): a change of it that matters runs update too. Gives the run, for other events to call.
        public static Action FollowHeld(INotifyPropertyChanged source, Func<INotifyPropertyChanged> held, Func<PropertyChangedEventArgs, bool> matters, Control view, Action update)
        {
            INotifyPropertyChanged followed = null;
            Action run = null;
            PropertyChangedEventHandler changed = (s, e) => { if (matters(e)) RunOn(view, run); };
            run = () =>
            {
                INotifyPropertyChanged now = held();
                if (now != followed)
                {
                    if (followed != null) followed.PropertyChanged -= changed;
                    followed = now;
                    if (followed != null) followed.PropertyChanged += changed;
                }
                update();
            };
            view.Disposed += (s, e) => { if (followed != null) followed.PropertyChanged -= changed; };
            Follow(source, view, run);
            return run;
        }

        // Whether a logic property holds: no statement or the default one (no condition of its own), else its truth.
        public static bool Holds(BoolLogicProperty logic)
        {
            ILogicComponent statement = logic?.Statement;
            return statement == null || statement.IsDefault || statement.IsTrue;
        }

        private static Control ButtonView(ActionButtonWindow window)
        {
            var view = new Button { FlatStyle = FlatStyle.Flat, TextImageRelation = TextImageRelation.ImageAboveText, BackColor = Color.FromArgb(72, 72, 78), ForeColor = Color.White };
            var tip = new ToolTip();
            view.Click += (s, e) => window.ActionButton_Click(false);
            ButtonVisualsDescription visuals = window.ButtonProps.StaticButtonDescription;
            Action update = () =>
            {
                // A text button shows its text; an image button its image, captioned by its (localized) tool tip.
                string caption = new[] { visuals.ButtonType == ButtonTypes.TextButton ? visuals.ButtonText : null, window.ToolTipProps.StandardToolTip, visuals.ButtonText, window.ButtonProps.PreLogicAction }
                    .FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
                view.Text = caption;
                Image image = visuals.ButtonType == ButtonTypes.ImageButton ? visuals.WF_Image?.NativeImage as Image : null;
                view.Image = image == null ? null : new Bitmap(image, FitSize(image.Size, Math.Max(8, view.Height - 24)));
                view.Enabled = !window.InAction && Holds(window.EnableLogic);
                tip.SetToolTip(view, string.IsNullOrWhiteSpace(window.ToolTip) ? caption : window.ToolTip);
            };
            Follow(window, view, update);
            Follow(visuals, view, update);
            FollowStatement(window.EnableLogic, view, update);
            view.Disposed += (s, e) => tip.Dispose();
            return view;
        }

        private static Size FitSize(Size size, int height)
        {
            return size.Height <= height ? size : new Size(Math.Max(1, size.Width * height / size.Height), height);
        }

        private static Control FieldView(DataFieldWindow window)
        {
            var view = new TextBox { BorderStyle = BorderStyle.FixedSingle };
            Action update = () =>
            {
                // The chosen field's value (through its format when read-only), followed as it changes
                IFieldValue field = window.CurrentDataField;
                // the window's own text is edited only while no provider field is chosen (a field whose device is gone shows none)
                view.ReadOnly = window.ReadOnlyCheckBoxProp.EffectiveCheck || (field != null ? field.IsReadOnly : window.FieldChooserProp.MyDataSource.CurrentPropertyName.Key != null);
                string format = window.FieldChooserProp.DataFieldFormatString;
                string text = field == null ? window.DataFieldContent : field.ValueAsString;
                if (view.ReadOnly && text != null && format != null && format.Contains("{0}")) text = format.Replace("{0}", text);
                if (view.ReadOnly || !view.Focused) { view.Text = text ?? string.Empty; view.Modified = false; } // Mono's Text keeps the flag
            };
            Action run = FollowHeld(window, () => window.CurrentDataField, e => true, view, update);
            EventHandler visuals = (s, e) => RunOn(view, run);
            window.UpdateVisualsRequest += visuals;
            view.Disposed += (s, e) => window.UpdateVisualsRequest -= visuals;
            FollowStatement(window.EnableLogic, view, () => view.Enabled = Holds(window.EnableLogic));
            EventHandler commit = (s, e) =>
            {
                if (view.ReadOnly || !view.Modified) return; // only text the user changed is written
                if (window.CurrentDataField != null) window.CurrentDataField.ValueAsString = view.Text; else window.DataFieldContent = view.Text;
                view.Modified = false;
            };
            view.Leave += commit;
            view.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) commit(s, e); };
            return view;
        }

        private static Control TextView(TextWindow window)
        {
            var view = new RichTextBox { BorderStyle = BorderStyle.None };
            Follow(window, view, () =>
            {
                view.ReadOnly = !window.EditModeProp.EffectiveCheck;
                if (view.Focused) return;
                byte[] rtf = window.RTF_File;
                string content = rtf == null ? string.Empty : Encoding.UTF8.GetString(rtf);
                if (content.StartsWith(@"{\rtf")) view.Rtf = content; else view.Text = content;
            });
            view.Leave += (s, e) => { if (!view.ReadOnly) window.RTF_File = Encoding.UTF8.GetBytes(view.Rtf); };
            return view;
        }

        private static Control SliderView(SliderWindow window)
        {
            var view = new TrackBar { Minimum = 0, TickStyle = TickStyle.BottomRight };
            bool updating = false;
            Follow(window, view, () =>
            {
                updating = true;
                int count = window.SliderPoints?.Count() ?? 0;
                view.Maximum = Math.Max(0, count - 1);
                view.Value = Math.Max(0, Math.Min(view.Maximum, window.SliderValue));
                view.Enabled = window.IsSliderEnabled && count > 1;
                updating = false;
            });
            view.ValueChanged += (s, e) => { if (!updating) window.SliderValue = view.Value; };
            return view;
        }
    }
}
