using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using System.Configuration;

namespace TrackIt.Core.Configuration.MultisourceConfigurationImpl
{
    /// <summary>
    /// Converts between configuration XML and ConfigurationSection trees. Scalar types are not
    /// written as elements. They survive a round trip only through the type attribute, which is
    /// copied with the other element attributes in both directions.
    /// </summary>
    internal static class XmlConfigurationHelper
    {
        #region constants
        private const string ConfigurationFileHeader = @"<?xml version=""1.0"" encoding=""utf-8"" ?>";
        private const string ConfigurationTag = "configuration";
        private const string SectionTag = "section";
        private const string SectionTagNameAttribute = "name";
        private const string ValueTag = "value";
        private const string TypeAttribute = "type";

        private const string DataTypeString = "String";
        private const string DataTypeText = "Text";
        private const string DataTypeInt = "Int";
        private const string DataTypeFloat = "Float";
        private const string DataTypeCalendar = "Calendar";
        private const string DataTypeDateTime = "DateTime";
        #endregion

        #region Convert between XML and ConfigurationSections
        /// <summary>
        /// Given a source stream containing configuration XML data, create
        /// an XmlDocument instance, load the source data into it, and find the rootSectionNode
        /// by the given path name.
        /// </summary>
        /// <param name="stream">stream containing configuration XML data</param>
        /// <param name="sectionPath">the configuration XML path of the section to be loaaded</param>
        /// <param name="xmlDoc">an XmlDocument instance loaded with the source XML values</param>
        /// <param name="rootSectionNode">an XmlNode instance representing the root configuration section</param>
        public static void LoadXmlDocument(Stream stream, string sectionPath, ref XmlDocument xmlDoc, ref XmlNode rootSectionNode)
        {
            if (stream == null)
            {
                // A null stream leaves xmlDoc and rootSectionNode as the caller passed them.
                return;
            }

            xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            xmlDoc.XmlResolver = null;
            // rootSectionNode becomes null when sectionPath matches nothing, so callers must check
            // it.
            xmlDoc.Load(stream);
            // Make sure to use XPath syntax for sectionPath in the App.config file.                                  
            rootSectionNode = xmlDoc.SelectSingleNode(sectionPath);
        }


        public static void LoadXmlDocument(TextReader textReader, string sectionPath, ref XmlDocument xmlDoc, ref XmlNode rootSectionNode)
        {
            if (textReader == null)
            {
                // As in the stream overload, null input changes neither ref argument.
                return;
            }

            xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(textReader);           
            // Make sure to use XPath syntax for sectionPath in the App.config file.                                  
            rootSectionNode = xmlDoc.SelectSingleNode(sectionPath);
        }

        /// <summary>
        /// Given an XML schema reference set a new XmlDocument is created and initialized with
        /// this schema.  The rootSectionNode is set to this new configuration.
        /// </summary>
        /// <param name="sectionPath"></param>
        /// <param name="xmlDoc"></param>
        /// <param name="rootSectionNode"></param>
        public static void CreateXmlDocument(string sectionPath, ref XmlDocument xmlDoc, ref XmlNode rootSectionNode)
        {
            xmlDoc = new XmlDocument();
            string schemaHeader = ConfigurationFileHeader + Environment.NewLine +
                                  "<" + ConfigurationTag + ">" + Environment.NewLine + "</" + ConfigurationTag + ">";

            // Starts from an empty configuration element; any previous xmlDoc is replaced.
            xmlDoc.LoadXml(schemaHeader);
            
            XmlNode rootConfigurationNode = xmlDoc.SelectSingleNode(ConfigurationTag);

            string startingChildNodeName = sectionPath; //default to the entire path
            // Only the first segment is dropped: configuration/rampComponent has its slash at
            // index 13 and gives rampComponent. sectionPath must therefore be name or root/name. A
            // longer path or a leading slash leaves a slash in the element name, and CreateElement
            // throws.
            int index = sectionPath.IndexOf("/");
            if(index > 0) //check for path hierarchy
            {
                //chop off falgship tag
                startingChildNodeName = sectionPath.Substring(index+1);
            }
            XmlElement rootElement = xmlDoc.CreateElement(startingChildNodeName);
            // The element's name attribute equals its own tag, e.g. rampComponent with
            // name="rampComponent".
            rootElement.SetAttribute(XmlConfigurationHelper.SectionTagNameAttribute, startingChildNodeName);
            // The new element always goes directly under configuration, whatever the first segment
            // of sectionPath was.
            rootSectionNode = rootConfigurationNode.AppendChild(rootElement);

        }

        /// <summary>
        /// Copies a CDOM subtree into an XmlDocument instance returned as an XmlNode
        /// </summary>
        /// <param name="section">the root node to walk the hierarchy from</param>
        /// <param name="doc">the XmlDocument instance representing the source XML</param>
        /// <param name="sectionNode">The XmlNode that points to the current section location in the
        /// the parent XmlDocument</param>
        public static void PopulateXmlFromCdom(ConfigurationSection section, XmlDocument doc, XmlNode sectionNode)
        {
            // !Warning: This could lead to hierarchies as opposed to sections which is what request are meant
            // to be.  However, it will get the parameter URIs spot on because those are supported first!            

            //support client cache clearing
            XmlElement sectionElement = (XmlElement)sectionNode;
            // RemoveAll clears both child nodes and attributes, so the node is rebuilt from the
            // section alone and the name attribute is written back right after.
            sectionElement.RemoveAll();
            sectionElement.SetAttribute(SectionTagNameAttribute, section.Name);

            // Get parameters first.                            
            if (section.HasParameters)
            {
                // Walk the parameters tree first.  because to generate the config, we'll use a schema file
                // and generate the sections from the parameters.  This can lead to weirdness, so watch out!

                //reset our current node to replace it with our new content, keeping in mind all the content may
                //change!
                Dictionary<string, ConfigurationParameter> paramMap = section.GetParameters();
                // Parameters are written before subsections, each in dictionary enumeration order.
                foreach (ConfigurationParameter parameter in paramMap.Values)
                {
                    // The parameter name becomes the element tag, so it must be a valid XML name
                    // or CreateElement throws.
                    XmlElement paramElement = doc.CreateElement(parameter.Name);

                    // Now create the sub-elements for this element.  Type them because our client
                    // apps want to know what they are getting. !IMPORTANT Do not change the
                    // names of the Element tags or else these won't be read correctly.
                    if (parameter is ListConfigurationParameter)
                    {
                        // Each list item becomes a value child. An empty list writes an element
                        // with no children, which PopulateCdomFromXml reads back as an empty
                        // string parameter rather than a list.
                        Collection<string> lists = ((ListConfigurationParameter) parameter).Value;
                        foreach (string l in lists)
                        {
                            XmlElement valueElement = doc.CreateElement(ValueTag);
                            valueElement.InnerText = l;
                            paramElement.AppendChild(valueElement);
                        }
                    }
                    else
                    {
                        if (parameter is StringConfigurationParameter)
                        {
                            paramElement.InnerText = ((StringConfigurationParameter) parameter).Value;
                        }
                        else if (parameter is TextConfigurationParameter)
                        {
                            paramElement.InnerText = ((TextConfigurationParameter) parameter).Value;
                        }
                        else if (parameter is IntegerConfigurationParameter)
                        {
                            // Numeric and date text comes from each parameter's ToString. On read
                            // it is parsed with the invariant culture.
                            paramElement.InnerText = ((IntegerConfigurationParameter) parameter).ToString();
                        }
                        else if (parameter is FloatConfigurationParameter)
                        {
                            paramElement.InnerText = ((FloatConfigurationParameter) parameter).ToString();
                        }
                        else if (parameter is DateConfigurationParameter)
                        {
                            paramElement.InnerText = ((DateConfigurationParameter) parameter).ToString();
                        }
                        else if (parameter is DateTimeConfigurationParameter)
                        {
                            paramElement.InnerText = ((DateTimeConfigurationParameter) parameter).ToString();
                        }
                        else
                        {
                            // Any parameter type not listed above stops the whole write.
                            throw new ConfigurationException(
                                ConfigurationErrorCode.InvalidConfigurationParameterType);
                        }
                    }

                    if (parameter.HasAttributes)
                    {
                        Dictionary<string, ParameterAttribute> paramAttributes = parameter.GetAttributes();
                        foreach (ParameterAttribute pa in paramAttributes.Values)
                        {
                            // Attributes, type included, are written verbatim; that attribute is
                            // what restores the scalar type on read.
                            paramElement.SetAttribute(pa.Name, pa.Value);
                        }
                    }

                    sectionNode.AppendChild(paramElement);
                }
            }

            // After setting the parameters in the XML, then we move to handling subsections
            if (section.HasSubsections)
            {
                // Walk the section tree.
                Dictionary<string, ConfigurationSection> secMap = section.GetSubsections();
                foreach (ConfigurationSection cs in secMap.Values)
                {
                    // Every subsection becomes a section element carrying its name, even when it
                    // has no content.
                    XmlElement subsection = doc.CreateElement(SectionTag);
                    //set its name attribute
                    subsection.SetAttribute(SectionTagNameAttribute, cs.Name);
                    XmlNode subsectionNode = sectionNode.AppendChild(subsection);
                    // Empty subsections stay a bare section element, with no recursion.
                    if (cs.HasSubsections || cs.HasParameters)
                    {
                        //add it to the current node
                        PopulateXmlFromCdom(cs, doc, subsectionNode);
                    }
                }
            }
        }

        /// <summary>
        /// Given an XmlNode that represents one or more sections, create a CDOM hierarchy representing
        /// the same data
        /// </summary>
        /// <param name="node"></param>
        /// <param name="section"></param>
        /// <returns></returns>
        public static void PopulateCdomFromXml(XmlNode node, ConfigurationSection section)
        {
            // Start looking at the children
            if (node.HasChildNodes)
            {
                // Only element children count; text and comments at section level are ignored.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode childNode = node.ChildNodes[i];
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        /*****************************
                        *     Handle Sections
                        *****************************/
                        // Check to see if this is a "section" child node and make a section.
                        if (String.Compare(childNode.LocalName, SectionTag, false) == 0)
                        {
                            // A section element without a name attribute fails here with
                            // NullReferenceException. The tag test is case-sensitive, so an
                            // element named Section is read as a parameter.
                            string childName = childNode.Attributes[SectionTagNameAttribute].Value;
                            string childPath = string.Empty;
                            
                            //Oddity; we'll double up depending on if the parent section is root I think
                            if(section.IsRoot)
                            {
                                // Root sections join path and name with no separator. Below the
                                // root a slash is inserted, e.g. path configuration and name
                                // general give configuration/general.
                                childPath = section.Path + section.Name;
                            }
                            else
                            {
                                childPath = section.Path + "/" + section.Name;
                            }

                            // The child is linked to its parent both by the constructor and by
                            // SetSubsection.
                            ConfigurationSection childSection = new ConfigurationSection(childName, childPath, section);
                            section.SetSubsection(childSection);

                            // Hit the children if there are any.
                            if (childNode.HasChildNodes)
                            {
                                PopulateCdomFromXml(childNode, childSection);
                            }
                        }
                        /*****************************
                        *     Handle Parameters
                        *****************************/
                        else
                        {
                            ConfigurationParameter configurationParameter = null;
                            // Any other element is a parameter named by its tag.
                            string parameterName = childNode.LocalName;
                            if (childNode.HasChildNodes)
                            {
                                if (childNode.NodeType == XmlNodeType.Element)
                                {
                                    // Check if it is a simple element with child text.  The only good way to
                                    // get at the type is to use the attributes on the element.
                                    if (childNode.ChildNodes.Count == 1 &&
                                        childNode.ChildNodes[0].NodeType == XmlNodeType.Text)
                                    {
                                        // Exactly one text child means a scalar. The type
                                        // attribute is compared case-insensitively, and an absent
                                        // or unknown type becomes String. Int and Float use the
                                        // invariant culture whatever the machine culture. Bad or
                                        // out-of-range Int text throws FormatException or
                                        // OverflowException. Float goes through double, so 3.4e39
                                        // becomes float infinity instead of failing.
                                        XmlElement childElement = (XmlElement) childNode;
                                        if (String.Compare(childElement.GetAttribute(TypeAttribute), DataTypeText,
                                                           true) == 0)
                                        {
                                            // Text
                                            configurationParameter =
                                                new TextConfigurationParameter(parameterName, childNode.InnerText,
                                                                               section);
                                        }
                                        else if (String.Compare(childElement.GetAttribute(TypeAttribute), DataTypeInt,
                                                                true) == 0)
                                        {
                                            // Number
                                            configurationParameter =
                                                new IntegerConfigurationParameter(parameterName,
                                                                                  int.Parse(childNode.InnerText, CultureInfo.InvariantCulture), section);
                                        }
                                        else if (String.Compare(childElement.GetAttribute(TypeAttribute), DataTypeFloat,
                                                                true) == 0)
                                        {
                                            // Float
                                            configurationParameter =
                                                new FloatConfigurationParameter(parameterName,
                                                                                (float)double.Parse(childNode.InnerText, CultureInfo.InvariantCulture),
                                                                                section);
                                        }
                                        else if (String.Compare(childElement.GetAttribute(TypeAttribute),
                                                                DataTypeCalendar, true) == 0)
                                        {
                                            // Calendar
                                            DateTime val = DateTime.Parse(childNode.InnerText, CultureInfo.InvariantCulture);
                                            Calendar cal = CultureInfo.InvariantCulture.Calendar;
                                            cal.AddDays(val, 0);
                                            cal.AddHours(val, 0);
                                            cal.AddMonths(val, 0);
                                            cal.AddWeeks(val, 0);
                                            cal.AddYears(val, 0);
                                            configurationParameter = new DateConfigurationParameter(parameterName, val,
                                                                                                    section);
                                        }
                                        else if (String.Compare(childElement.GetAttribute(TypeAttribute),
                                                                DataTypeDateTime, true) == 0)
                                        {
                                            // DateTime
                                            configurationParameter =
                                                new DateTimeConfigurationParameter(parameterName,
                                                                                   DateTime.Parse(childNode.InnerText, CultureInfo.InvariantCulture),
                                                                                   section);
                                        }
                                        else
                                        {
                                            // String
                                            configurationParameter =
                                                new StringConfigurationParameter(parameterName, childNode.InnerText,
                                                                                 section);
                                        }
                                    }
                                    else
                                    {
                                        // Anything other than a single text child is read as a
                                        // list, including a lone CDATA child. Every child must be
                                        // named value; a comment, CDATA section or other element
                                        // throws ConfigurationException.
                                        Collection<string> lists = new Collection<string>();
                                        foreach (XmlNode valueNode in childNode.ChildNodes)
                                        {
                                            if (String.Compare(valueNode.LocalName, ValueTag, false) == 0)
                                            {
                                                lists.Add(valueNode.InnerText);
                                            }
                                            else
                                            {
                                                throw new ConfigurationException(
                                                    ConfigurationErrorCode.InvalidConfigurationParameter);
                                            }
                                        }
                                        // List items keep the order they have in the file.
                                        configurationParameter = new ListConfigurationParameter(parameterName, lists,
                                                                                                section);
                                    }
                                }
                            }
                            else
                            {
                                // String
                                configurationParameter = new StringConfigurationParameter(parameterName, string.Empty,
                                                                                          section);
                            }
                            // Create the parameter's attributes - but DO NOT add '@' to the front of the name.
                            foreach (XmlAttribute attribute in childNode.Attributes)
                            {
                                // Every attribute, type included, is stored under its plain name.
                                ParameterAttribute paramAttribute = new ParameterAttribute(attribute.Name, attribute.Value, configurationParameter);
                                configurationParameter.SetAttribute(paramAttribute);
                            }

                            // Add the parameter to the parent section
                            section.SetParameter(configurationParameter);
                        }
                    }
                }
            }
        }

        #endregion        
    }
}
