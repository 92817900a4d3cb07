/*
 * Wraps one Signal XML element for editing: Active and AppSignalId read and write that element's
 * attributes directly, so changes go into the tree it belongs to. The constructor requires a Name
 * attribute and adds missing Active and AppSignalId attributes with defaults, which changes the
 * XML itself.
 */
using System ;
using System.Linq;
using System.Xml.Linq;

namespace Quavoria.DsCanDecoderLib.DecoderSettings
{
    public class SignalEntry
    {
        public XElement XSignal
        {
            get;
            set;
        }
        public int CanId
        {
            get;
            set;
        }
        public string MessageName
        {
            get;
            set;
        }
        public string SignalName
        {
            get;
            set;
        }
        public bool Active
        {
            get
            {
                // Throws if the attribute text is not a valid boolean.
                return (bool)XSignal.Attribute("Active");
            }
            set
            {
                XSignal.SetAttributeValue("Active", value.ToString());
            }
        }

        public int AppSignalId
        {
            get
            {
                return (int)XSignal.Attribute("AppSignalId");
            }
            set
            {
                XSignal.SetAttributeValue("AppSignalId", value.ToString());
            }
        }


        public SignalEntry(int canId, string messageName, XElement xsignal)
        {
            XSignal = xsignal;
            CanId = canId;
            MessageName = messageName;
            
            string signalName = (string)xsignal.Attribute("Name");
            if(signalName == null)
            {
                // Caught by ExtractMessages, which reports the whole message as faulty.
                throw new Exception(String.Format("In {0}: Signal [{1}]: No Name. {2}", "ActivationVM", "Unknown", xsignal.ToString()));
            }
            SignalName = signalName;

            // Defaults to -1, the same unassigned id the converter shows as "-".
            int? appSigId = (int?)(from el in xsignal.Attributes("AppSignalId") select el).FirstOrDefault<XAttribute>();
            if (appSigId == null)
            {
                appSigId = -1;
                xsignal.Add(new XAttribute("AppSignalId", appSigId.ToString()));
            }

            bool? active = (bool?)(from el in xsignal.Attributes("Active") select el).FirstOrDefault<XAttribute>();
            if(active == null)
            {
                active = false;
                xsignal.Add(new XAttribute("Active", "False"));
            }
            // Writing the values back rewrites them in the setters' form, e.g. Active "true"
            // becomes "True".
            Active = (bool)active;
            AppSignalId = (int)appSigId;


            
            
        }
        
    }
}
