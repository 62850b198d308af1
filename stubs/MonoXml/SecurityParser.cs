// Stands in for Mono's Mono.Xml.SecurityParser (public in Unity's mscorlib): parses XML text with
// System.Xml and gives the tree as System.Security.SecurityElement.
using System.Linq;
using System.Security;
using System.Xml.Linq;

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement m_Root;

        public void LoadXml(string xml) { m_Root = Convert(XDocument.Parse(xml).Root); }

        public SecurityElement ToXml() { return m_Root; }

        static SecurityElement Convert(XElement x)
        {
            var e = new SecurityElement(x.Name.LocalName);
            foreach (var a in x.Attributes().Where(a => !a.IsNamespaceDeclaration))
                e.AddAttribute(a.Name.LocalName, SecurityElement.Escape(a.Value));
            string text = string.Concat(x.Nodes().OfType<XText>().Select(t => t.Value));
            if (text.Trim().Length > 0) e.Text = SecurityElement.Escape(text);
            foreach (var c in x.Elements()) e.AddChild(Convert(c));
            return e;
        }
    }
}
