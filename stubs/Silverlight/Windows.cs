// Stands in for Silverlight's System.Windows: the element tree, the application and its events.
// Nothing is drawn; the host reads the elements' state instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class DependencyObject
    {
        public Dispatcher Dispatcher { get; } = Dispatcher.Current;
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private object _dataContext;

        // The names and bindings of the XAML that this element is the root of.
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        internal readonly List<Action> Bindings = new List<Action>();

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public string Name { get; set; }

        public FrameworkElement Parent { get; internal set; }

        public event EventHandler<RoutedEventArgs> Loaded;

        public object DataContext
        {
            get
            {
                return _dataContext ?? Parent?.DataContext;
            }
            set
            {
                _dataContext = value;
                FrameworkElement root = this;
                while (root.Parent != null)
                {
                    root = root.Parent;
                }
                // Setting any element's DataContext reruns every binding of the tree's root;
                // Silverlight also updates a binding when its source raises PropertyChanged, which
                // this stub does not listen for.
                root.Bindings.ForEach(binding => binding());
            }
        }

        public object FindName(string name)
        {
            return Names.TryGetValue(name, out object element) ? element : null;
        }

        /// <summary>
        /// Loaded fires only when something calls this method; Silverlight raises it by itself for
        /// each element as it enters the visual tree.
        /// </summary>
        internal void OnLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public UIElement RootVisual { get; set; }

        public event EventHandler<StartupEventArgs> Startup;

        internal void OnStartup()
        {
            Startup?.Invoke(this, new StartupEventArgs());
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string resource = resourceLocator.OriginalString;
            resource = resource.Substring(resource.IndexOf(";component/") + ";component/".Length);
            using (Stream stream = component.GetType().Assembly.GetManifestResourceStream(resource))
            {
                new XamlLoader(component).Load(component, XElement.Load(stream));
            }
        }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Uri Source { get; internal set; }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }
}
