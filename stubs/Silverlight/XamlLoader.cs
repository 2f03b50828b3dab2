// Stands in for Silverlight's XAML parser: builds a component's element tree from its embedded XAML
// by reflection. Attributes with no matching property (colours, fonts, alignment) only change
// looks, which the stand-in does not draw, so they are left out.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string ClrNamespacePrefix = "clr-namespace:";

        private readonly object _component;
        private readonly FrameworkElement _root;

        internal XamlLoader(object component)
        {
            _component = component;
            _root = component as FrameworkElement;
        }

        internal object Load(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes().Where(attribute => !attribute.IsNamespaceDeclaration))
            {
                if (attribute.Name.NamespaceName != XamlNamespace)
                {
                    SetAttribute(target, attribute.Name.LocalName, attribute.Value);
                }
                else if (attribute.Name.LocalName == "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                    _root.Names[attribute.Value] = target;
                }
            }

            foreach (XElement childElement in element.Elements())
            {
                FrameworkElement child = (FrameworkElement)Load(Create(childElement.Name), childElement);
                child.Parent = (FrameworkElement)target;
                if (target is Panel panel)
                {
                    panel.Children.Add(child);
                }
                else
                {
                    // Any other parent gets the child through a property named Content;
                    // Silverlight uses the property that the type's ContentPropertyAttribute
                    // names.
                    target.GetType().GetProperty("Content").SetValue(target, child);
                }
            }

            return target;
        }

        private object Create(XName name)
        {
            string typeNamespace = name.NamespaceName;
            Type type = typeNamespace.StartsWith(ClrNamespacePrefix)
                ? _component.GetType().Assembly.GetType(typeNamespace.Substring(ClrNamespacePrefix.Length) + "." + name.LocalName, true)
                : typeof(Application).Assembly.GetExportedTypes().First(exported => exported.Name == name.LocalName);
            return Activator.CreateInstance(type);
        }

        private void SetAttribute(object target, string name, string value)
        {
            EventInfo eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                MethodInfo handler = _component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, _component, handler));
                return;
            }

            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
            {
                return;
            }

            if (value.StartsWith("{Binding "))
            {
                // Only the bare form {Binding Name} is read, as one property of the context;
                // Silverlight also accepts Path=, Mode=, converters and dotted paths, which this
                // stub would take as part of the name.
                string path = value.Substring("{Binding ".Length).TrimEnd('}');
                FrameworkElement element = (FrameworkElement)target;
                _root.Bindings.Add(() =>
                {
                    object context = element.DataContext;
                    if (context != null)
                    {
                        property.SetValue(target, context.GetType().GetProperty(path).GetValue(context));
                    }
                });
                return;
            }

            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted = type.IsEnum ? Enum.Parse(type, value)
                : type == typeof(object) ? value
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            property.SetValue(target, converted);
        }
    }
}
