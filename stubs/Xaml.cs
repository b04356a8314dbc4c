// Stand-in for the phone's XAML reader behind Application.LoadComponent: builds the elements of a page,
// control or application from its XAML, sets the attributes that the code reads, registers each x:Name and
// wires each event attribute to the method of that name. Attributes that only drawing needs are left aside.
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static XElement Read(string path)
        {
            using (var stream = Application.Open(path))
            {
                return stream == null ? null : XElement.Load(stream);
            }
        }

        internal static void Load(object component, Uri uri)
        {
            Fill(component, Read(uri.OriginalString) ?? throw new ArgumentException("No XAML at " + uri), component);
        }

        internal static Type Type(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("No type " + fullName);
        }

        // owner is the page, control or application whose methods handle the events.
        private static void Fill(object target, XElement element, object owner)
        {
            foreach (var attribute in element.Attributes())
            {
                var name = attribute.Name;
                if (name == X + "Name")
                {
                    ((FrameworkElement)target).Name = attribute.Value;
                }
                // Attribute values in braces, such as bindings and static resources, are never
                // applied here, nor are attached properties or attributes of other namespaces
                // apart from x:Name; the phone's XAML reader applies them.
                if (name.Namespace != XNamespace.None || name.LocalName.Contains('.') || attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                var property = target.GetType().GetProperty(name.LocalName);
                var e = target.GetType().GetEvent(name.LocalName);
                if (e != null)
                {
                    var handler = owner.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new MissingMethodException(owner.GetType().FullName, attribute.Value);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, owner, handler));
                }
                else if (property != null && property.CanWrite)
                {
                    property.SetValue(target, Convert(attribute.Value, property.PropertyType));
                }
            }
            foreach (var child in element.Elements())
            {
                if (!child.Name.LocalName.Contains('.'))
                {
                    var created = (UIElement)Create(child, owner);
                    if (target is Panel panel)
                    {
                        panel.Children.Add(created);
                    }
                    else
                    {
                        target.GetType().GetProperty(target is Border ? "Child" : "Content").SetValue(target, created);
                    }
                }
                else if (target.GetType().GetProperty(child.Name.LocalName.Split('.')[1])?.GetValue(target) is IList list)
                {
                    // a property element whose items go into a list, as ApplicationLifetimeObjects
                    foreach (var item in child.Elements())
                    {
                        list.Add(Create(item, owner));
                    }
                }
            }
        }

        private static object Create(XElement element, object owner)
        {
            var ns = element.Name.NamespaceName;
            // An element with no clr-namespace is looked for only in System.Windows.Controls,
            // while the phone's default XAML namespace also covers types such as those of
            // System.Windows.Shapes.
            var clrNamespace = ns.StartsWith("clr-namespace:") ? ns.Substring("clr-namespace:".Length).Split(';')[0] : "System.Windows.Controls";
            var created = Activator.CreateInstance(Type(clrNamespace + "." + element.Name.LocalName));
            Fill(created, element, owner);
            return created;
        }

        private static object Convert(string text, Type type)
        {
            if (type == typeof(Thickness))
            {
                var n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0], n[0], n[0], n[0]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            return type.IsEnum ? Enum.Parse(type, text) : System.Convert.ChangeType(text, type == typeof(object) ? typeof(string) : type, CultureInfo.InvariantCulture);
        }
    }
}
