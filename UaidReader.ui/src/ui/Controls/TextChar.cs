/*
 * A single-character text box used as one segment of a masked input. Each keystroke or pasted
 * character is checked against the segment's allowed set and stored in Value, and focus then moves
 * along the NextFocusElement and PrevFocusElement links. Value holds the real character, while the
 * displayed Text shows PasswordChar instead when that is set. Arrow, Tab, Backspace and Delete are
 * handled in the preview stage to walk between or clear neighbouring segments.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace UaidReader.ui.Controls
{
    public class TextChar : TextBox
    {
        private static readonly System.Windows.DependencyProperty PasswordCharProperty =
            DependencyProperty.Register("PasswordChar", typeof(char), typeof(TextChar));
        /// <summary>
        /// The default '\0' means the real character is displayed.
        /// </summary>
        public char PasswordChar
        {
            get { return (char)GetValue(PasswordCharProperty); }
            set { SetValue(PasswordCharProperty, value); }
        }

        private static readonly System.Windows.DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(char), typeof(TextChar));
        public char Value
        {
            get { return (char)GetValue(ValueProperty); }
            // '\0' clears the shown text; otherwise, with PasswordChar '*', storing 'K' shows "*".
            set { SetValue(ValueProperty, value); Text = value == 0 ? string.Empty : (PasswordChar != 0 ? PasswordChar.ToString() : value.ToString()); }
        }

        private static readonly System.Windows.DependencyProperty NextFocusElementProperty =
            DependencyProperty.Register("NextFocusElement", typeof(FrameworkElement), typeof(TextChar));
        public FrameworkElement NextFocusElement
        {
            get { return (FrameworkElement)GetValue(NextFocusElementProperty); }
            set { SetValue(NextFocusElementProperty, value); }
        }

        private static readonly System.Windows.DependencyProperty PrevFocusElementProperty =
            DependencyProperty.Register("PrevFocusElement", typeof(FrameworkElement), typeof(TextChar));
        public FrameworkElement PrevFocusElement
        {
            get { return (FrameworkElement)GetValue(PrevFocusElementProperty); }
            set { SetValue(PrevFocusElementProperty, value); }
        }

        public bool IsCharacters { get; set; }
        public bool IsSpecialCharacters { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Writes the property directly instead of through Value, so clearing the text does not
            // set Text again.
            if (string.IsNullOrEmpty(Text))
            {
                SetValue(ValueProperty, '\0');
            }
        }

        public TextChar()
            : base()
        {
            this.MaxLength = 1;
            AddHandler(DataObject.PastingEvent,
                new DataObjectPastingEventHandler((object s, DataObjectPastingEventArgs e) =>
                {
                    // Pasted text is uppercased and fed through PasteChars, and the default paste
                    // is always cancelled, so clipboard text never lands in the box unfiltered.
                    if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                    {
                        PasteChars((e.SourceDataObject.GetData(DataFormats.UnicodeText) as string).ToUpper().ToCharArray());
                    }
                    e.CancelCommand();
                }
            ));
        }

        /// <summary>
        /// Takes the first acceptable character and passes the rest to the next segment
        /// recursively. Rejected characters beep and are skipped while the same segment retries.
        /// For example, pasting "a-1" into a letter segment followed by a digit segment stores 'A';
        /// the next segment then skips '-' and stores '1'. Characters left over when the next
        /// element is not a TextChar are dropped.
        /// </summary>
        public void PasteChars(char[] chars)
        {
            if (chars.Length > 0)
            {
                // '<' only in special segments, A-Z only in letter segments, and digits in any
                // segment.
                if ((IsSpecialCharacters && chars[0] == '<') ||
                   ((IsCharacters && (chars[0] >= 'A') && (chars[0] <= 'Z')) || (char.IsDigit(chars[0]))))
                {
                    Value = chars[0];
                    if (NextFocusElement is TextChar next_text_char)
                    {
                        next_text_char.Focus();
                        next_text_char.PasteChars(chars.Skip(1).ToArray());
                    }
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play();
                    PasteChars(chars.Skip(1).ToArray());
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Right) || (e.Key == Key.Tab))
            {
                MoveFocusToNextSegment();
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                MoveFocusToPreviousSegment();
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                // The caret is kept at the end, so a nonzero index means this segment holds a
                // character to clear before moving back.
                if (CaretIndex != 0)
                {
                    Value = '\0';
                }
                MoveFocusToPreviousSegment();
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                // Clears the following segment and moves into it; in the last segment the key is
                // left unhandled.
                if (NextFocusElement is TextChar next_text_char)
                {
                    next_text_char.Value = '\0';
                    MoveFocusToNextSegment();
                    e.Handled = true;
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            char ch;
            // Special is tested before letters, and digits are accepted whatever the flags; an
            // accepted key stores the character and advances focus.
            if (IsSpecialCharacters && IsSpecial(e, out ch))
            {
                Value = ch;
                MoveFocusToNextSegment();
            }
            else if (IsCharacters && IsChar(e, out ch))
            {
                Value = ch;
                MoveFocusToNextSegment();
            }
            else if (IsNum(e, out ch))
            {
                Value = ch;
                MoveFocusToNextSegment();
            }
            // Every key is marked handled, including rejected ones.
            e.Handled = true;
        }

        private bool IsChar(KeyEventArgs e, out char value)
        {   // A-Z, 
            value = '\0';
            if (((e.Key >= Key.A) && (e.Key <= Key.Z)) && ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == 0))
            {
                // Relies on Key.A to Key.Z being consecutive: Key.C gives 'A' + 2 = 'C'. Shift is
                // refused, so letters come only from unshifted keys and are stored uppercase.
                value = (char)('A' + (e.Key - Key.A));
                return true;
            }
            return false;
        }
        private bool IsSpecial(KeyEventArgs e, out char value)
        {   // <
            value = '\0';
            // The comma key pressed with Shift gives '<'.
            if ((e.Key == Key.OemComma) && ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0))
            {
                value = '<';
                return true;
            }
            return false;
        }
        private bool IsNum(KeyEventArgs e, out char value)
        {   // 0-9
            value = '\0';
            // Shifted digit keys are refused; Key.D7 or Key.NumPad7 gives '7'.
            if (((e.Key >= Key.D0) && (e.Key <= Key.D9)) && ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == 0))
            {
                value = (char)('0' + (e.Key - Key.D0));
                return true;
            }
            if (((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) && ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == 0))
            {
                value = (char)('0' + (e.Key - Key.NumPad0));
                return true;
            }
            return false;
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            // Pins the caret after the text, so typing and the Backspace check always work at the
            // end.
            if (Text.Length != CaretIndex)
            {
                CaretIndex = Text.Length;
            }
        }

        private void MoveFocusToPreviousSegment()
        {
            // In the first segment this target is the PasswordBox's NextFocus; the caret goes to
            // the end to match OnSelectionChanged.
            if (PrevFocusElement is not null)
            {
                PrevFocusElement.Focus();
                if (PrevFocusElement is TextBox prev_text_box)
                {
                    prev_text_box.CaretIndex = prev_text_box.Text.Length;
                }
            }
        }

        private void MoveFocusToNextSegment()
        {
            if (NextFocusElement is not null)
            {
                NextFocusElement.Focus();
                if (NextFocusElement is TextBox next_text_box)
                {
                    next_text_box.CaretIndex = next_text_box.Text.Length;
                }
            }
        }
    }
}
