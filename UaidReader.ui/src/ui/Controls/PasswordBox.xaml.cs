/*
 * Builds a row of single-character TextChar segments from a mask string and exposes their combined
 * characters as Text. Setting Mask rebuilds the segments inside EditPannel, chains each segment's
 * previous and next focus targets, and focuses the first segment. NextFocus links the last segment
 * to an outside element.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UaidReader.ui.Controls
{
    public partial class PasswordBox : ContentControl
    {
        public FrameworkElement NextFocus
        {
            get { return (FrameworkElement)GetValue(NextFocusProperty); }
            set { SetValue(NextFocusProperty, value); }
        }

        private static readonly System.Windows.DependencyProperty NextFocusProperty =
            DependencyProperty.Register("NextFocus", typeof(FrameworkElement), typeof(PasswordBox), 
                new FrameworkPropertyMetadata(null, OnNextFocusChanged));
        /// <summary>
        /// Mask never sets the last segment's NextFocusElement, so this callback is what links it
        /// outward, and only when segments already exist at the time NextFocus changes.
        /// </summary>
        private static void OnNextFocusChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is PasswordBox pb)
            {
                if (e.NewValue is FrameworkElement fe)
                {
                    TextChar tc = pb.Segments.LastOrDefault();
                    if (tc is not null)
                    {
                        tc.NextFocusElement = fe;
                    }
                }
            }
        }

        private IEnumerable<TextChar> Segments { 
            get 
            {
                return EditPannel.Children.OfType<TextChar>();
            } 
        }

        private string __mask;
        public string Mask
        {
            get { return __mask; }
            set
            {
                EditPannel.Children.Clear();
                // The first segment's previous target is NextFocus itself; after that, each new
                // segment becomes the previous one for the next iteration.
                FrameworkElement prev_el = NextFocus;
                __mask = value;
                // 'w' allows letters, 's' allows '<', and '*' masks the shown character; every
                // segment accepts digits. For example "w*9" gives a letter-or-digit segment, a
                // masked digit segment and a digit segment.
                foreach (var c in __mask)
                {
                    TextChar tb = new TextChar()
                    {
                        PrevFocusElement = prev_el,
                        IsCharacters = (c == 'w'),
                        IsSpecialCharacters = (c == 's'),
                        PasswordChar = (c == '*') ? '*' : '\0',
                        Style = FindResource("TextCharStyle") as Style
                    };
                    if (prev_el is TextChar ptb)
                    {
                        ptb.NextFocusElement = tb;
                    }
                    prev_el = tb;
                    EditPannel.Children.Add(tb);
                }
                FocusManager.SetFocusedElement(this, Segments.FirstOrDefault());
            }
        }

        public string Text
        {
            set
            {
                // Zip stops at the shorter sequence, so extra characters are dropped and extra
                // segments keep their values.
                foreach (var i in Segments.Zip(value, (el, c) => new { el, c }).Where(i => (i.el is not null) || (i.c != '\0')))
                {
                    i.el.Value = i.c;
                }
            }
            get
            {
                // Empty segments are skipped, so values A, empty, C read back as "AC".
                return string.Concat(Segments.Where(c => c.Value != '\0').Select(c => c.Value));
            }
        }

        public PasswordBox()
            : base()
        {
            InitializeComponent();
        }
    };
}
