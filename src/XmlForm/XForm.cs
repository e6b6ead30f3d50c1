/*
 * Lays out a form from an XML file. Root attributes become form properties. Each child element
 * becomes a WinForms control of that type name, added to a fill-docked flow panel. Controls are
 * wired to the derived form's handlers named Name_Event, and a Method attribute makes Click call
 * that public method with Param converted to its first parameter's type.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace XmlForm.XForm
{
    public class XForm : Form
    {
        /// <summary>
        /// 按XML布局建立窗口：根元素的属性设到窗口上，每个子元素是一个控件
        /// </summary>
        protected void LoadXml(string XmlName, object DataSource)
        {
            XmlDocument Doc = new XmlDocument();
            Doc.Load(XmlName);
            SetProperties(this, Doc.DocumentElement);
            FlowLayoutPanel Panel = new FlowLayoutPanel();
            Panel.Dock = DockStyle.Fill;
            Controls.Add(Panel);
            foreach (XmlElement Element in Doc.DocumentElement.SelectNodes("*"))
            {
                // The element name must be a type in the System.Windows.Forms assembly, such as
                // Button or DataGrid; because of the true argument, an unknown name throws.
                Control Ctl = (Control)Activator.CreateInstance(typeof(Form).Assembly.GetType("System.Windows.Forms." + Element.Name, true));
                Panel.Controls.Add(Ctl);
                // Properties are set before the handler lookup below, because that lookup builds
                // Name_Event names from the Name set here.
                SetProperties(Ctl, Element);
                // A DataMember attribute causes the whole DataSet to be passed in as DataSource,
                // so the control needs a DataSource property.
                if (Element.HasAttribute("DataMember")) Ctl.GetType().GetProperty("DataSource").SetValue(Ctl, DataSource, null);
                foreach (EventInfo Event in Ctl.GetType().GetEvents())
                {
                    MethodInfo Handler = GetType().GetMethod(Ctl.Name + "_" + Event.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (Handler != null) Event.AddEventHandler(Ctl, Delegate.CreateDelegate(Event.EventHandlerType, this, Handler));
                }
                if (Element.HasAttribute("Method")) Ctl.Click += MethodHandler(Element.GetAttribute("Method"), Element.GetAttribute("Param"));
            }
        }

        private EventHandler MethodHandler(string MethodName, string Param)
        {
            MethodInfo Method = GetType().GetMethod(MethodName);
            ParameterInfo[] Parameters = Method.GetParameters();
            return delegate
            {
                try
                {
                    // A method with no parameters is called without arguments; otherwise only the
                    // first parameter is filled, so Param "2" becomes int 2 for an int parameter.
                    Method.Invoke(this, Parameters.Length == 0 ? null : new object[] { TypeDescriptor.GetConverter(Parameters[0].ParameterType).ConvertFromInvariantString(Param) });
                }
                catch (TargetInvocationException E)
                {
                    MessageBox.Show(E.InnerException.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };
        }

        private static void SetProperties(object Target, XmlElement Element)
        {
            foreach (XmlAttribute Attribute in Element.Attributes)
            {
                PropertyDescriptor Property = TypeDescriptor.GetProperties(Target)[Attribute.Name];
                // Attributes that name no property, such as Method and Param, are skipped; values
                // are parsed with the property's converter under the invariant culture.
                if (Property != null) Property.SetValue(Target, Property.Converter.ConvertFromInvariantString(Attribute.Value));
            }
        }
    }
}
