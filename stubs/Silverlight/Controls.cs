// Stands in for Silverlight's System.Windows.Controls: the controls' state and events, with no
// drawing. The host acts as the user through the internal members (OnClick, Press, Release).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        internal void Press()
        {
            OnMouseLeftButtonDown(new MouseButtonEventArgs());
        }

        internal void Release()
        {
            OnMouseLeftButtonUp(new MouseButtonEventArgs());
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        internal void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class CheckBox : ContentControl
    {
        private bool? _isChecked = false;

        public event EventHandler<RoutedEventArgs> Checked;

        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class Slider : Control
    {
        private double _value;

        public double Minimum { get; set; }

        public double Maximum { get; set; } = 10;

        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                double oldValue = _value;
                _value = Math.Max(Minimum, Math.Min(Maximum, value));
                if (_value != oldValue)
                {
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double>(oldValue, _value));
                }
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ComboBox : Control
    {
        private object _selectedItem;

        public IEnumerable ItemsSource { get; set; }

        public string DisplayMemberPath { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (value != _selectedItem)
                {
                    _selectedItem = value;
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }
    }

    public class ChildWindow : ContentControl
    {
        internal static readonly List<ChildWindow> OpenWindows = new List<ChildWindow>();

        private bool? _dialogResult;

        public event EventHandler Closed;

        // As in Silverlight, setting the result closes the window.
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        public void Show()
        {
            OpenWindows.Add(this);
        }

        public void Close()
        {
            OpenWindows.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    // The dialog takes the next line typed to the host as the chosen file's path; an empty line
    // cancels.
    public class OpenFileDialog
    {
        public string Filter { get; set; }

        public FileInfo File { get; private set; }

        public bool? ShowDialog()
        {
            Console.WriteLine("file to open (an empty line cancels):");
            string path = Console.ReadLine();
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            File = new FileInfo(path);
            return true;
        }
    }
}
