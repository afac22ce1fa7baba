/*
 * Loads an SVG file and replaces each <use> whose xlink:href points to another file ("file#id")
 * with the element that has that id in the file. It then moves every linearGradient from the main
 * and the loaded documents into one new defs element placed first under the root. After loading,
 * groups can be hidden, shown, faded or de-emphasized by id, and these edits change the shared
 * _doc. ToHtml and Save serialize whatever state _doc holds at that moment. ToHtml wraps a copy of
 * the root in an HTML page whose script scales down the de-emphasized ids listed in
 * _demphaizedGraphics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Zennetia.GeoBase;
using Mirabex.Util;

namespace Zennetia.Navigation.ScaleableVectorGraphics
{
    public class SVG
    {
        protected string _fileName;
        protected XDocument _doc;
        protected XNamespace _svgNameSpace = "http://www.w3.org/2000/svg";
        protected XNamespace _xLinkNameSpace = "http://www.w3.org/1999/xlink";
        protected XNamespace _htmlNameSpace = "http://www.w3.org/1999/xhtml";
        /// <summary>
        /// Keyed by the file part of each href, this holds each external document loaded, so
        /// OrganizeDefinitions can gather its gradients.
        /// </summary>
        protected Dictionary<string, XDocument> _usedSVGs;
        /// <summary>
        /// A cache keyed by the full href, so each external element is loaded and expanded once and
        /// then reused for later links to it.
        /// </summary>
        protected Dictionary<string, XElement> _loadedNodes;

        protected List<string> _demphaizedGraphics = new List<string>();
        public SVG(string filename)
        {
            _fileName = filename;
            _usedSVGs = new Dictionary<string, XDocument>();
            _loadedNodes = new Dictionary<string, XElement>();
            // LoadSVG returns null for a missing file, which makes IsValid false and GetSvgData
            // return an empty string.
            _doc = LoadSVG();

        }

        public bool IsValid { get { return _doc != null; } }
        /// <summary>
        ///     Gets the SVG's actual source code.
        /// </summary>
        /// <returns>A fully populated SVG contents that can be displayed directly.</returns>
        public string GetSvgData()
        {
            if (_doc == null)
                return String.Empty;
            return _doc.ToString();
        }

        private XDocument LoadSVG()
        {
            XDocument doc = null;
            if (File.Exists(_fileName))
            {
                // DTDs are ignored and no resolver is set, so external DTDs and entities are not
                // fetched.
                doc = XDocument.Load(XmlReader.Create(_fileName, new XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    ValidationType = ValidationType.None,
                    XmlResolver = null,
                }));
                // Combining must run first, so the external documents are in _usedSVGs before
                // OrganizeDefinitions collects their gradients.
                CombineSVGFiles(doc);
                OrganizeDefinitions(doc);
            }
            return doc;
        }

        private void CombineSVGFiles(XDocument doc)
        {
            var parentSVGs = new List<string>();
            CombineSVGFiles(doc.Root, parentSVGs);
        }

        /// <summary>
        /// "icons.svg#arrow" gives "icons.svg" and "arrow", and "#arrow" gives an empty file part.
        /// Input with more than one '#' leaves nodeName empty.
        /// </summary>
        private void ParseNodeName(string input, out string fileName, out string nodeName)
        {
            string[] parts = input.Split('#');
            fileName = parts[0];
            nodeName = string.Empty;
            if (parts.Length == 2)
                nodeName = parts[1];
        }

        private void CombineSVGFiles(XElement element, List<string> parentSVGs)
        {
            // The matches are copied to a list first, because ReplaceWith changes the tree that
            // Descendants would otherwise still be enumerating.
            foreach (XElement child in new List<XElement>(element.Descendants(_svgNameSpace + "use")))
            {
                // Every <use> must carry xlink:href, or .Value throws.
                string linkValue = child.Attribute(_xLinkNameSpace + "href").Value;
                string filename, nodeName;
                ParseNodeName(linkValue, out filename, out nodeName);
                // Links already on the current chain of parent links, links with no file part, and
                // links to this same file are left unchanged as <use>.
                bool alreadyIncluded = parentSVGs.Contains(linkValue) || filename.Length == 0 || filename == Path.GetFileName(_fileName);
                //Don't include links to ourselves, it'll cause some infinite (out of memory) trouble.
                if (!alreadyIncluded)
                {
                    if (!_loadedNodes.ContainsKey(linkValue))
                    {
                        // When no element has that id, the <use> stays and nothing is cached, so a
                        // later identical href tries loading again.
                        var node = GetXMLFromSVG(filename, nodeName);
                        if (node == null)
                            continue;
                        var newParentSVGs = new List<string>(parentSVGs);
                        newParentSVGs.Add(linkValue);
                        // The loaded element's own links are expanded recursively, with this href
                        // added to the chain so a cycle is skipped.
                        CombineSVGFiles(node, new List<string>(newParentSVGs));
                        _loadedNodes[linkValue] = node;
                    }
                    child.ReplaceWith(_loadedNodes[linkValue]);
                }

            }
        }

        private XElement FindById(XDocument doc, string id)
        {
            foreach (XElement child in doc.Descendants())
            {
                if (child.HasAttributes)
                {
                    var idAttribute = child.Attribute("id");
                    if (idAttribute != null && idAttribute.Value == id)
                        return child;
                }
            }
            return null;
        }
        private XElement GetXMLFromSVG(string file, string node)
        {
            string originalFile = file;
            // The path is resolved against the main file's directory, including for links found
            // inside inlined elements.
            file = Path.Combine(Path.GetDirectoryName(_fileName), file);
            XDocument doc = XDocument.Load(XmlReader.Create(file, new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Ignore,
                ValidationType = ValidationType.None,
                XmlResolver = null,
            }));
            // Loading the same file again replaces this entry with the newer document.
            _usedSVGs[originalFile] = doc;

            return FindById(doc, node);

        }

        private bool IsReferencableMaterial(XElement node)
        {
            return node.Name == _svgNameSpace + "linearGradient";
        }

        /// <summary>
        /// When ids repeat, the first gradient seen wins, and the main document is scanned before
        /// the external ones. Each chosen gradient is removed from where it was and added to the
        /// new defs.
        /// </summary>
        private void OrganizeDefinitions(XDocument doc)
        {

            var materials = new Dictionary<string, XElement>();
            StripMaterials(materials, doc);
            foreach(var otherDoc in _usedSVGs.Values)
            {
                StripMaterials(materials, otherDoc);
            }

            XElement definitions = new XElement(_svgNameSpace + "defs");
            foreach(var mat in materials.Values)
            {
                mat.Remove();
                definitions.Add(mat);
            }

            doc.Root.AddFirst(definitions );
        }

        private void StripMaterials(Dictionary<string, XElement> materials, XDocument doc)
        {
            foreach(XElement child in doc.Descendants())
            {
                if (IsReferencableMaterial(child))
                {
                    // Every linearGradient needs an id attribute, or .Value throws.
                    string id = child.Attribute("id").Value;
                    if (!materials.ContainsKey(id))
                        materials[id] = child;
                }
            }
        }

        /// <summary>
        ///     Overlay one SVG onto another.
        /// </summary>
        /// <param name="svg">The SVG to place on top (inside the root svg node of this document).</param>
        protected void OverlaySVG(SVG svg)
        {
            // The other SVG's de-emphasized ids are carried over so the generated script also
            // scales them.
            _demphaizedGraphics.AddRange(svg._demphaizedGraphics);

            var svgDocs = svg.GetSVGContents();
            var thisDocs = GetSVGContents();
            // Every svg element of the other document, nested ones included, is appended inside
            // this document's first svg element. With none here, only the ids are merged.
            if (thisDocs.Count > 0)
            {
                var collection = thisDocs[0];
                foreach (var document in svgDocs)
                {
                    collection.Add(document);
                }
            }
        }

        private List<XElement> GetSVGContents()
        {
            var toReturn = new List<XElement>();
            if (_doc != null)
                toReturn.AddRange(_doc.Descendants(_svgNameSpace + "svg"));
            return toReturn;
        }

        /// <summary>
        /// Only g elements are searched, and the first match in document order is returned.
        /// </summary>
        public bool TryFindGraphicById(string id, out XElement result)
        {
            result = null;
            if (_doc == null)
                return false;
            foreach (XElement child in _doc.Descendants(_svgNameSpace + "g"))
            {
                if (child.HasAttributes)
                {
                    var idElement = child.Attribute("id");
                    if (idElement != null && idElement.Value == id)
                    {
                        result = child;
                        break;
                    }
                }
            }
            return result != null;
        }

        public bool TryGetAttribute(XElement element, string attribute, out XAttribute result)
        {
            result = null;
            if (element.HasAttributes)
            {
                result = element.Attribute(attribute);
            }
            return result != null;
        }


        public void SetOpacity(IEnumerable<string> ids, double opacity)
        {
            // One attribute value serves every match. A matched group that already has an opacity
            // attribute gets it overwritten.
            var opacityAttribute = new XAttribute("opacity", opacity);
            if (ids != null)
            {
                foreach (string id in ids)
                {
                    XElement match;
                    if (TryFindGraphicById(id, out match))
                    {
                        match.SetAttributeValue(opacityAttribute.Name, opacityAttribute.Value);
                    }
                }
            }
        }

        protected void ScaleElement()
        {

        }

        /// <summary>
        /// Each found group gets display="none", and unknown ids are ignored.
        /// </summary>
        public void HideGraphics(IEnumerable<string> ids)
        {
            if (ids != null)
            {
                foreach (string id in ids)
                {
                    XElement match;
                    if (TryFindGraphicById(id, out match))
                    {
                        match.SetAttributeValue("display", "none");
                    }
                }
            }
        }

        public void DemphasizeGraphics(IEnumerable<string> ids)
        {
            // This replaces rather than extends the list. ids must not be null here, because the
            // List constructor reads it before SetOpacity's null check.
            _demphaizedGraphics = new List<string>(ids);
            SetOpacity(ids, 0.6);

        }

        /// <summary>
        /// The display attribute is removed only when it is exactly "none", which undoes
        /// HideGraphics; other values stay.
        /// </summary>
        public void ShowGraphics(IEnumerable<string> ids)
        {
            if (ids != null)
            {
                foreach (string id in ids)
                {
                    XElement match;
                    XAttribute attrib;
                    if (TryFindGraphicById(id, out match) && TryGetAttribute(match, "display", out attrib))
                    {
                        if (attrib.Value == "none")
                        {
                            attrib.Remove();
                        }
                    }
                }
            }
        }

        public XDocument XML { get { return _doc; } }


        protected XDocument GetHTMLDoc()
        {
            // The head gets CSS that makes html, body and the .fullscreen class fill the window on
            // a black background.
            var html = new XElement(_htmlNameSpace + "html");
            var head = new XElement(_htmlNameSpace + "head");
            var style = new XElement(_htmlNameSpace + "style");
            style.Value = "html,body {\n" +
                        "margin: 0px; padding: 0px;\n" +
                         " width: 100%; height: 100%; background-color: black; }\n\n" +
                       " .fullscreen {\n" +
                        " width: 100%; height: 100%; display: block\n"
                         + " }";
            head.Add(style);
            var script = new XElement(_htmlNameSpace + "script");
            script.SetAttributeValue("type", "text/javascript");
            // A placeholder is used because text set here would be XML-escaped on output, which
            // turns the script's "<" into "&lt;". The real script is substituted into the
            // serialized string.
            script.Value = "ZENNETIASVGJAVASCRIPT";
            head.Add(script);

            var body = new XElement(_htmlNameSpace + "body");
            // main() is defined by GetJavascript, which InsertJavaScript puts in place of the
            // placeholder.
            body.SetAttributeValue("onload", "main();");
            if (_doc != null)
            {
                // The root is copied, so setting the class here does not change _doc.
                var svgRoot = new XElement(_doc.Root);
                svgRoot.SetAttributeValue("class", "fullscreen");
                body.Add(svgRoot);
            }
            html.Add(head);
            html.Add(body);
            var topLevelDoc = new XDocument();
            topLevelDoc.Add(html);
            return topLevelDoc;
        }

        /// <summary>
        /// Quoted ids are joined into a JavaScript array, and null extra code becomes an empty
        /// extra() body. For each element found, the script replaces its transform with a 0.8 scale
        /// about its bounding-box centre. A box at x=10, y=0, w=20, h=40 gives "translate(20, 20)
        /// scale(0.8) translate(-20, -20)".
        /// </summary>
        protected string GetJavascript(string extraJavascript)
        {
            if (extraJavascript == null)
                extraJavascript = string.Empty;

            var dangerousCraps = string.Empty;
            foreach (var sucka in _demphaizedGraphics)
            {
                if (dangerousCraps.Length > 0)
                    dangerousCraps += ", ";
                dangerousCraps += "\"" + sucka + "\"";
            }


            return "function main() {\n" +
                      "extra();\n" +
                      "var notImportant = [" + dangerousCraps + "];\n" +
                      "for(i = 0; i < notImportant.length; i++) {\n" +
                      "var sign = document.getElementById(notImportant[i]);\n" +
                      "if (sign) {\n" +
                      "var bbox = sign.getBBox();\n" +
                      "var attr = document.createAttribute(\"transform\");\n" +
                      "var scale = 0.8;\n" +
                      "var xLoc = bbox.x + (bbox.width / 2.0);\n" +
                      "var yLoc = bbox.y + (bbox.height / 2.0);\n" +
                      "attr.value = \"translate(\" + xLoc + \", \" + yLoc + \") scale(\" + scale + \") translate(\" + -xLoc + \", \" + -yLoc + \")\"; \n" +

                      "sign.setAttributeNode(attr);\n" +

                      "}}}\n\n" +

                      "function extra() {\n" + extraJavascript + "\n}";

        }

        protected string InsertJavaScript(string html, string premadeJavascript = null)
        {
            // Every occurrence of the placeholder in the serialized page is replaced with the
            // generated script.
            return html.Replace("ZENNETIASVGJAVASCRIPT", GetJavascript(premadeJavascript));
        }

        /// <summary>
        /// Overrides can pass their own code to InsertJavaScript so it runs in extra().
        /// </summary>
        public virtual string ToHtml()
        {
            var htmlSource = GetHTMLDoc().ToString();
            htmlSource = InsertJavaScript(htmlSource);
            return htmlSource;
        }

        /// <summary>
        /// Writes the HTML page, not the bare SVG, and overwrites any existing file.
        /// </summary>
        public void Save(string file)
        {
            using (StreamWriter writer = new StreamWriter(file, false))
            {
                writer.Write(ToHtml());
            }
        }

    }
}
