/*
 * Turns a 96-byte buffer read from the touch controller into a list of per-key records and exposes
 * them as a list and as an XML tree. Parse drops buffers of the wrong length or with all bytes
 * equal; otherwise it refills the list in place from 4-byte slices and then raises
 * OnDriverKeySignalDataChanged. Clear swaps in a new empty list and raises the same event. Both
 * wait for every subscriber to finish before returning. KeyData and XMLData read whichever list is
 * current, so their results follow the last Parse or Clear.
 */
using WellaVan.Driver.Base;

using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace WellaVan.Driver.ATMEL_AT42QT1244
{
    public class ATMEL_AT42QT1244_KeyDataSet
    {
        #region Object Sync Variable
        /// <summary>
        /// Static, so Parse calls on every instance of this class are serialized, not only calls on
        /// the same instance.
        /// </summary>
        private static readonly object _parseLock = new object();
        #endregion

        /// <summary>
        /// Clear replaces this list with a new one, but Parse empties and refills it in place. A
        /// list taken from KeyData before Clear keeps its old entries, while one taken before Parse
        /// sees the new records.
        /// </summary>
        private List<ATMEL_AT42QT1244_KeyData> _KeyDataSet;

        #region Constructor
        public ATMEL_AT42QT1244_KeyDataSet()
        {
            _KeyDataSet = new List<ATMEL_AT42QT1244_KeyData>();
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Clear the Registerdata!
        /// </summary>
        public void Clear()
        {
            try
            {
                _KeyDataSet = new List<ATMEL_AT42QT1244_KeyData>();

                if (OnDriverKeySignalDataChanged != null)
                {
                    List<Task> _Tasks = new List<Task>();

                    // Each subscriber runs on its own thread-pool task, and WaitAll blocks until
                    // all have finished. An exception from any handler comes out of WaitAll as an
                    // AggregateException and is rethrown to the caller.
                    foreach (OnDriverRegisterDataChangedEventHandler yourEvent in OnDriverKeySignalDataChanged.GetInvocationList().Cast<OnDriverRegisterDataChangedEventHandler>())
                        _Tasks.Add(Task.Factory.StartNew(() => yourEvent(this)));

                    Task.WaitAll(_Tasks.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parse IO Data
        /// </summary>
        /// <param name="Data"></param>
        public void Parse(List<byte> Data)
        {
            try
            {
                // A Count other than 96 is ignored with no trace message and no event. A null Data
                // throws on Count, and that exception is rethrown.
                lock (_parseLock)
                {
                    //Data is 96
                    if (Data.Count == 96)
                    {
                        // Becomes true only if some byte differs from Data[0]. A buffer of 96
                        // copies of one value is traced as invalid, keeps the previous records and
                        // raises no event.
                        bool _isValid = false;

                        //Check if all Bytes from Driver are the same
                        #region Check if All buffer in Driver always the same

                        for (int i = 1; i < Data.Count; i++)
                        {
                            //if one Data is not the same as the first, than break. 
                            if (Data[0] != Data[i])
                            {
                                _isValid = true;
                                break;
                            }
                        }

                        #endregion

                        #region Process Valid Data

                        if (_isValid)
                        {
                            _KeyDataSet.Clear();

                            /* ####### Parse Data from Driver and save as ObjectDataset ####### */
                            //Signal and Refernece des KeyStruct have each a size of 2 and one place
                            for (int i = 0; i < Data.Count; i = i + 4)
                            {
                                // Steps i = 0, 4, ..., 92, giving 24 records. Record n is built
                                // from bytes 4n to 4n+3, so the fifth record uses bytes 16 to 19.
                                _KeyDataSet.Add(new ATMEL_AT42QT1244_KeyData(Data.GetRange(i, 4)));
                            }


                            //Fire Event whith the parsed data
                            #region Fire _OnKeyDataReceived Event

                            if (OnDriverKeySignalDataChanged != null)
                            {
                                // Handlers run while _parseLock is still held, so a Parse on any
                                // other thread waits until every handler has returned.
                                List<Task> _Tasks = new List<Task>();

                                foreach (OnDriverRegisterDataChangedEventHandler yourEvent in OnDriverKeySignalDataChanged.GetInvocationList().Cast<OnDriverRegisterDataChangedEventHandler>())
                                    _Tasks.Add(Task.Factory.StartNew(() => yourEvent(this)));

                                Task.WaitAll(_Tasks.ToArray());
                            }

                            #endregion
                        }
                        else
                        {
                            Trace.WriteLine("AT42QT1244_Driver ATMEL_AT42QT1244_KeyDataSet Data invalid!");
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Returns the Parsed Touch Data
        /// </summary>
        public List<ATMEL_AT42QT1244_KeyData> KeyData
        {
            get
            {
                // Returns the live list, not a copy, so the caller sees later in-place refills by
                // Parse.
                return _KeyDataSet;
            }
        }

        /// <summary>
        /// Returns the Key Data as XML Node
        /// </summary>
        public XmlNode XMLData
        {
            get
            {
                // A new document is built on every get, so each read returns a separate tree that
                // reflects the records at that moment.
                XmlDataDocument _xmlDataDocument = new XmlDataDocument();
                // Never appended to the document, so the result is a detached node owned by this
                // document.
                XmlNode _KeysNode = _xmlDataDocument.CreateElement("Keys");

                // Adds one Channel per record, with idx set to its list position: after a full
                // parse, 24 channels with idx 0 to 23, and none after Clear.
                for (int i = 0; i < _KeyDataSet.Count; i++)
                {
                    XmlNode _ChannelNode = _xmlDataDocument.CreateElement("Channel");
                    XmlAttribute _ChannelAttribute = _xmlDataDocument.CreateAttribute("idx");
                    _ChannelAttribute.Value = i.ToString();
                    _ChannelNode.Attributes.Append(_ChannelAttribute);

                    XmlNode _SignalNode = _xmlDataDocument.CreateElement("Signal");
                    XmlAttribute _SignalDataType = _xmlDataDocument.CreateAttribute("DataType");
                    XmlAttribute _SignalDataText = _xmlDataDocument.CreateAttribute("Value");
                    // Each value is written as its ToString text, and DataType holds the full
                    // runtime type name of that same value. The next three child elements follow
                    // the same pattern.
                    _SignalDataText.Value = _KeyDataSet[i].Signal.ToString();
                    _SignalDataType.Value = _KeyDataSet[i].Signal.GetType().ToString();
                    _SignalNode.Attributes.Append(_SignalDataType);
                    _SignalNode.Attributes.Append(_SignalDataText);
                    _ChannelNode.AppendChild(_SignalNode);

                    XmlNode _ReferenceNode = _xmlDataDocument.CreateElement("Reference");
                    XmlAttribute _ReferenceDataType = _xmlDataDocument.CreateAttribute("DataType");
                    XmlAttribute _ReferenceDataText = _xmlDataDocument.CreateAttribute("Value");
                    _ReferenceDataText.Value = _KeyDataSet[i].Reference.ToString();
                    _ReferenceDataType.Value = _KeyDataSet[i].Reference.GetType().ToString();
                    _ReferenceNode.Attributes.Append(_ReferenceDataType);
                    _ReferenceNode.Attributes.Append(_ReferenceDataText);
                    _ChannelNode.AppendChild(_ReferenceNode);

                    XmlNode _LSL_FailureNode = _xmlDataDocument.CreateElement("LSL_Failure");
                    XmlAttribute _LSL_FailureDataType = _xmlDataDocument.CreateAttribute("DataType");
                    XmlAttribute _LSL_FailureDataText = _xmlDataDocument.CreateAttribute("Value");
                    _LSL_FailureDataText.Value = _KeyDataSet[i].LSL_Failure.ToString();
                    _LSL_FailureDataType.Value = _KeyDataSet[i].LSL_Failure.GetType().ToString();
                    _LSL_FailureNode.Attributes.Append(_LSL_FailureDataType);
                    _LSL_FailureNode.Attributes.Append(_LSL_FailureDataText);
                    _ChannelNode.AppendChild(_LSL_FailureNode);

                    XmlNode _FMEA_FailureNode = _xmlDataDocument.CreateElement("FMEA_Failure");
                    XmlAttribute _FMEA_FailureDataType = _xmlDataDocument.CreateAttribute("DataType");
                    XmlAttribute _FMEA_FailureDataText = _xmlDataDocument.CreateAttribute("Value");
                    _FMEA_FailureDataText.Value = _KeyDataSet[i].FMEA_Failure.ToString();
                    _FMEA_FailureDataType.Value = _KeyDataSet[i].FMEA_Failure.GetType().ToString();
                    _FMEA_FailureNode.Attributes.Append(_FMEA_FailureDataType);
                    _FMEA_FailureNode.Attributes.Append(_FMEA_FailureDataText);
                    _ChannelNode.AppendChild(_FMEA_FailureNode);

                    _KeysNode.AppendChild(_ChannelNode);
                }

                return _KeysNode;
            }
        }

        /// <summary>
        /// Recursively maps an element to a one-entry dictionary keyed by its local name. The
        /// entry's value holds the element's attributes plus a _value entry: a lazily evaluated
        /// sequence of child maps if there are child elements, otherwise the text if the element is
        /// not empty. For &lt;a x="1"&gt;t&lt;/a&gt; the result is {a: {x: "1", _value: "t"}}; an
        /// empty &lt;a/&gt; gets no _value.
        /// </summary>
        private Dictionary<string, object> GetXmlValues(XElement xml)
        {
            Dictionary<string, object> _attributes = xml.Attributes().ToDictionary(d => d.Name.LocalName, d => (object)d.Value);
            // An attribute already named _value makes Add throw ArgumentException, and two
            // attributes sharing a local name make ToDictionary throw.
            if (xml.HasElements)
                _attributes.Add("_value", xml.Elements().Select(e => GetXmlValues(e)));
            else if (!xml.IsEmpty)
                _attributes.Add("_value", xml.Value);

            return new Dictionary<string, object> { { xml.Name.LocalName, _attributes } };
        }

        #region Event

        /// <summary>
        /// A Event firing whenever the key signal data is parsed or cleared
        /// </summary>
        public event OnDriverRegisterDataChangedEventHandler OnDriverKeySignalDataChanged;

        #endregion
    }
}
