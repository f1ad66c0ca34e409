/*
 * Wraps one XmlDocument, building element nodes and reading typed values from the node that an
 * XPath tag selects under a given node. Builders create elements with an empty namespace URI
 * through Node, then append them to the document or to a given parent. Each XML-prefixed reader
 * stores its SelectSingleNode match in the shared NewNode field. It falls back to a default when
 * the tag is missing or its text fails the check: an empty string, zero, false, the current time
 * or null.
 */
using System;
using System.Xml;
namespace MELDADEX.POP.BO {
	public class XML {
		XmlNode NewNode;
		XmlDocument NewDoc;
		public XML() {
			NewDoc = new XmlDocument();
		}
		public XML(string strXML) {
			NewDoc = new XmlDocument();
			NewDoc.LoadXml(strXML);
		}
		/// <summary>
		/// Replacing the document leaves nodes built earlier tied to the old one; AppendChild
		/// rejects nodes from another document.
		/// </summary>
		public XmlDocument DocumentNode {
			set { NewDoc = value; }
		}
		public XmlNode DocumentElement {
			get { return NewDoc.DocumentElement; }
			// XmlDocument allows only one document element, so appending a second element here
			// throws.
			set { NewDoc.AppendChild(value); }
		}
		public XmlNode CreateDocumentElement(string strNode) {
			return NewDoc.AppendChild(Node(strNode));
		}
		public XmlNode AddChildNode(XmlNode objCurrentNode, string strName) {
			return objCurrentNode.AppendChild(Node(strName));
		}
		public XmlNode AddChildNode(XmlNode objCurrentNode, XmlNode objChildNode) {
			return objCurrentNode.AppendChild(objChildNode);
		}
		public XmlNode Node(string strName) {
			return NewDoc.CreateNode(XmlNodeType.Element, strName, "");
		}
		/// <summary>
		/// The local NewNode hides the field, so building a node never overwrites the last reader
		/// match. InnerText escapes markup, so "a&lt;b" is stored as text, not parsed.
		/// </summary>
		public XmlNode Node(string strName, string Value) {
			XmlNode NewNode;
			NewNode = NewDoc.CreateNode(XmlNodeType.Element, strName, "");
			NewNode.InnerText = Value;
			return NewNode;
		}
		/// <summary>
		/// Gives the same result as Node(Name, Value).
		/// </summary>
		public XmlNode Element(string Name, string Value) {
			XmlNode Ele = Node(Name, Value);
			return Ele;
		}
		public string XMLString(XmlNode objCurrentNode, string Tag) {
			bool bISNode;
			string strText;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				strText = NewNode.InnerText;
			}
			else {
				strText = "";
			}
			return strText;
		}
		/// <summary>
		/// For example, text "12" under Tag "Qty" returns 12, while "abc" or a missing Qty returns
		/// 0.
		/// </summary>
		public Int64 XMLLong(XmlNode objCurrentNode, string Tag) {
			bool bISNode, bISNumeric;
			Int64 val;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				bISNumeric= ProgReference.IsNumeric(NewNode.InnerText);
				if (bISNumeric) {
					val =Convert.ToInt64( NewNode.InnerText);
				}
				else {
					val = 0;
				}
				
			}
			else {
				val = 0;
			}
			return val;
		}
		public int XMLInt(XmlNode objCurrentNode, string Tag) {
			bool bISNode, bISNumeric;
			int val;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				bISNumeric= ProgReference.IsNumeric(NewNode.InnerText);
				if (bISNumeric) {
					val =Convert.ToInt32( NewNode.InnerText);
				}
				else {
					val = 0;
				}
				
			}
			else {
				val = 0;
			}
			return val;
		}
		public double XMLDouble(XmlNode objCurrentNode, string Tag) {
			bool bISNode, bISNumeric;
			double val;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				bISNumeric= ProgReference.IsNumeric(NewNode.InnerText);
				if (bISNumeric) {
					val =Convert.ToDouble( NewNode.InnerText);
				}
				else {
					val = 0;
				}
				
			}
			else {
				val = 0;
			}
			return val;
		}
		/// <summary>
		/// TryParse accepts "true" in any letter case, but "1" or "yes" fail and yield false, just
		/// like a missing tag.
		/// </summary>
		public bool XMLBoolean(XmlNode objCurrentNode, string Tag) {
			bool bISNode, ISBoolean;
			bool val;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				Boolean.TryParse(NewNode.InnerText, out ISBoolean);
				if (ISBoolean) {
					val = true;
				}
				else {
					val = false;
				}
				
			}
			else {
				val = false;
			}
			return val;
		}
		/// <summary>
		/// The fallback is DateTime.Now taken at the start of the call, so a missing or bad date
		/// can't be told from the current time. Convert.ToDateTime parses with the current culture.
		/// </summary>
		public DateTime XMLDate(XmlNode objCurrentNode, string Tag) {
			bool bISNode, IsDateTime;
			DateTime val;
			DateTime InitialDate;
			InitialDate = System.DateTime.Now;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				IsDateTime= ProgReference.IsDate(NewNode.InnerText);
				if (IsDateTime) {
					val =Convert.ToDateTime( NewNode.InnerText);
				}
				else {
					val =InitialDate;
				}
				
			}
			else {
				val = InitialDate;
			}
			return val;
		}
		/// <summary>
		/// Returns the matched node itself, not a copy, so callers edit the document through it.
		/// </summary>
		public XmlNode XMLChild(XmlNode objCurrentNode, string Tag) {
			bool bISNode;
			XmlNode val;
			NewNode = objCurrentNode.SelectSingleNode(Tag);
			bISNode = NewNode != null;
			if (bISNode) {
				val = NewNode;
			}
			else {
				val = null;
			}
			return val;
		}
		/// <summary>
		/// Both properties return the whole document's InnerXml, including the root element.
		/// </summary>
		public string XMLConfigOptions {
			get  { return NewDoc.InnerXml.ToString(); }
		}
		public string XMLText {
			get { return NewDoc.InnerXml.ToString(); }
		}

	}
}
