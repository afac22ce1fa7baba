/*
 * Turns an XML language document into localized message text built from an object's data. LoadXML
 * must run first: it fills messageTypes from the children of the Lang root, and each type gets
 * groups keyed by element name or "Name>Id". GetLazyString finds a phrase and hands it to
 * GeneratePhraseFromGrammar. That walks the phrase's child nodes and wraps each element in a
 * LazyString delegate that calls one of the Handle* methods. Those handlers read values from the
 * context object by reflection (GetTypeValue), pick group entries by name, regex, digit pattern or
 * numeric range, and recurse back into GeneratePhraseFromGrammar. Grammar problems go through
 * Error, which throws only when debugMode is set; otherwise processing goes on with empty output.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Reflection;
using System.Globalization;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Internationalization
{
	public abstract class MessagesBundle
	{
		protected MessagesBundle()
		{
		}
		
		/// <summary>
		/// One entry per child element of the Lang root, keyed by element name. Each value holds
		/// the groups loaded for that message type.
		/// </summary>
		private Dictionary<string, MessageType> messageTypes = new Dictionary<string, MessageType>();
		internal string xmlSource;
		/// <summary>
		/// When false, Error does nothing, so bad grammar gives empty or partial text instead of an
		/// exception.
		/// </summary>
		internal bool debugMode;
		private bool loadXmlCalled;
		
		private bool logMessagePaths;

		[Unobfuscated]
		internal bool LogMessagePaths
		{
			get { return logMessagePaths; }
			// Turning logging on or off always starts a fresh, empty list of recorded paths.
			set
			{
				logMessagePaths = value;
				messagePaths = new List<string>();
			}
		}
		
		[Unobfuscated]
		internal List<string> messagePaths;

		/// <summary>
		/// Callers always go on after calling this, usually returning an empty result, because it
		/// only throws in debug mode.
		/// </summary>
		void Error(string msg)
		{
			if (debugMode)
				throw new MessagesBundleException(msg + "  Source: " + xmlSource);
		}
		
		internal void LoadXML(XmlDocument langDoc)
		{
			loadXmlCalled = true;
			XmlNodeList nodes = langDoc.SelectNodes("Lang/*");
			foreach (XmlNode node in nodes)
			{				
				if (messageTypes.ContainsKey(node.Name))
				{
					Error("Duplicate children of Lang with name '" + node.Name + "'");
				}
				else
				{
					// Desc and Cultures are metadata, but they still get their own MessageType
					// entry below.
					if (node.Name == "Desc")
						m_description = node.InnerText;

					// Only the first child of Cultures is used as the culture ID.
					if (node.Name == "Cultures" && node.ChildNodes.Count > 0)
					{
						m_culture = node.ChildNodes[0].InnerText;
						// If the name is not a known culture, the failure is ignored and
						// m_bundleCulture stays at the invariant culture.
						try
						{
							m_bundleCulture = CultureInfo.GetCultureInfo(m_culture);
						}
						catch
						{
						}
					}
					MessageType msgType = new MessageType();
					messageTypes.Add(node.Name, msgType);
					loadGroups(msgType.groups, langDoc, "Lang/" + node.Name + "/Groups/*");
					// The Phrases node itself becomes a group named "Phrases", with no Id, which
					// is the key GetLazyString and HandleGetPhraseNode look up.
					loadGroups(msgType.groups, langDoc, "Lang/" + node.Name + "/Phrases");
				}
			}
			return;
		}
		
		string m_description;

		string m_culture;

		public string CultureDescription
		{
			get { return m_description; }
		}

		public string CultureID
		{
			get { return m_culture; }
		}

		/// <summary>
		/// Forces evaluation of the lazy text, trims it, and turns every run of two or more spaces
		/// or tabs into one space, so "turn  left " becomes "turn left".
		/// </summary>
		public string GetString(string type, string phrase, object obj)
		{
			return twoOrMoreSpaces.Replace(GetLazyString(type, phrase, obj).ToString().Trim(), " ");
		} 
		
		public bool SupportsMessageType(string type)
		{
			return messageTypes.ContainsKey(type);
		}

		/// <summary>
		/// Looks up the phrase element by its Id in the type's Phrases group and renders it with
		/// obj as the context. Missing Phrases or a missing phrase returns empty text, or throws in
		/// debug mode.
		/// </summary>
		public LazyString GetLazyString(string type, string phrase, object obj)
		{
			if (messageTypes.ContainsKey(type))
			{
				if (!messageTypes[type].groups.ContainsKey("Phrases"))
				{
					Error("No Phrases node");
					return LazyString.Empty;
				}
				else if(!messageTypes[type].groups["Phrases"].ValuesById.ContainsKey(phrase))
				{
					Error("No Phrase node '" + phrase + "'");
					return LazyString.Empty;
				}
				return GeneratePhraseFromGrammar(messageTypes[type].groups, messageTypes[type].groups["Phrases"], messageTypes[type].groups["Phrases"].ValuesById[phrase], obj, null);	
			}
			else
			{
				// Unlike grammar errors, an unknown message type always throws, whatever debugMode
				// is. The four well-known types get their own exception types.
				if (type == "Directions")
					throw new TextDirectionsNotSupportedException("Text directions aren't supported for the chosen culture.");
				if (type == "Strings")
					throw new StringsNotSupportedException("Navigation directions aren't supported for the chosen culture.");
				if (type == "Announcements")
					throw new AnouncementsNotSupportedException("Announcements aren't supported for the chosen culture.");
				if (type == "TTSAnnouncements")
					throw new AnouncementsNotSupportedException("TTS Announcements aren't supported for the chosen culture.");
					
				throw new MessagesBundleTypeMissingException("The chosen culture does not support this operation.");
				
			}
		}

		/// <summary>
		/// Builds the output by joining one LazyString per non-comment child of node, in document
		/// order. Text nodes are taken literally. Elements are dispatched by name to a handler that
		/// is wrapped in a delegate instead of being called here. The match argument carries the
		/// Regex match of an enclosing Regexp entry, for use by Match and Digitmatch children.
		/// </summary>
		public LazyString GeneratePhraseFromGrammar(Dictionary<string, Group> groups, Group group, XmlNode node, object obj, Match match)
		{
			 LazyString output = LazyString.Empty;
			 string accumulatePath = string.Empty;
			 foreach (XmlNode child in node.ChildNodes)
			 {
				 if (child.NodeType != XmlNodeType.Comment)
				 {
				 	// Each child starts with an empty path so that LeaveNode calls made while it
				 	// is handled describe only that child.
				 	if (LogMessagePaths)
				 		currentPath = string.Empty;
					// An excluded child still passes through the logging below, but adds empty
					// text.
					bool include = IsIncluded(obj, child);
				
					string prefix = string.Empty;
					if (child.Attributes != null && child.Attributes["Prefix"] != null)
						prefix = child.Attributes["Prefix"].Value;
					string suffix = string.Empty;
					if (child.Attributes != null && child.Attributes["Suffix"] != null)
						suffix = child.Attributes["Suffix"].Value;
					// A trailing space is added by default. Any NoSuffixSpace attribute turns this
					// off, whatever its value.
					bool suffixSpace = true;
					if (child.Attributes != null && child.Attributes["NoSuffixSpace"] != null)
						suffixSpace = false;
									
					// The delegates capture this per-iteration local, so each one keeps its own
					// child node.
					XmlNode childCapture = child;
	
					LazyString resolved = LazyString.Empty;
					if (include)
					{
						if (child.NodeType == XmlNodeType.Text)
							resolved = new LazyString(child.InnerText);
						else if (child.Name == "GetPhrase")
							resolved = new LazyString(delegate()
						                               {
															return PrefixAndSuffix(
																HandleGetPhraseNode(groups, childCapture, obj).ToString(),
																prefix,
																suffix,
																suffixSpace
															);
						                               });
						else if (child.Name == "LookupGroup") 
							resolved = new LazyString(delegate()
							                          {                           
														return PrefixAndSuffix(
															HandleLookupGroupNode(groups, childCapture, obj).ToString(),
															prefix,
															suffix,
															suffixSpace
														);
							                          });
						else if (child.Name == "Digitmatch")
							resolved = new LazyString(delegate() 
								                      {
								                      	return PrefixAndSuffix(
								                      		HandleDigitmatchNode(groups, group, childCapture, obj, match).ToString(),
															prefix,
															suffix,
															suffixSpace
								                      	);
								                      });
						else if (child.Name == "Match")
							resolved = new LazyString(delegate()
							                          {
														return PrefixAndSuffix(
															HandleMatchNode(groups, group, childCapture, match).ToString(),
															prefix,
															suffix,
															suffixSpace
														);
							                          });
						else if (child.Name == "GetString")
							resolved = new LazyString(delegate()
							                          {
														return PrefixAndSuffix(
															HandleGetStringNode(childCapture, obj),
															prefix,
															suffix,
															suffixSpace
														);
							                          });
						else if(child.Name == "NumericDisplay")
							resolved = new LazyString(delegate()
							                          {
														return PrefixAndSuffix(
															HandleNumericDisplay(childCapture, obj),
															prefix,
															suffix,
															suffixSpace
														);
							                          });
						else if (child.Name == "Error")
							Error("Error node encountered in '" + node.OuterXml + "'");
						else
							Error("Error in '" + child.OuterXml + "': Invalid node type");
					}
										
					// Children that are excluded, unknown, or Error nodes add LazyString.Empty
					// here.
					output += resolved;
					
					// The child's path is wrapped in the parent's Id, or "?" when the parent has
					// none, and recorded as one message path.
					if (LogMessagePaths)
					{
						string nodeID = "?";
						if (node.Attributes["Id"] != null)
							nodeID = node.Attributes["Id"].InnerText;
							
						LeaveNode(nodeID);
						if (messagePaths == null)
							messagePaths = new List<string>();
						messagePaths.Add(currentPath);
					}
					
					/* This seeks to ensure that the names of all nodes end up in the messages path. */
					if (LogMessagePaths && currentPath.Length > 0)
						accumulatePath += (accumulatePath.Length > 0 ? "/" : "") + currentPath;
				 }
			}
			// Leaves the joined paths of all children in currentPath so the caller's own LeaveNode
			// can wrap them.
			if (LogMessagePaths)
				currentPath = accumulatePath;
				
			return output;
		}
				
		/// <summary>
		/// Empty text stays empty, with no prefix or suffix. For example, "5" with prefix "(" and
		/// suffix ")" becomes "(5) ", and the space is skipped when suffixSpace is false or the
		/// text already ends in a space.
		/// </summary>
		static string PrefixAndSuffix(string str, string prefix, string suffix, bool suffixSpace)
		{
			if (str.Length > 0)
			{
				str = prefix + str + suffix;
				if (suffixSpace && !str.EndsWith(" "))
					str += " ";
				return str;
			}
			return string.Empty;
		}

		/// <summary>
		/// bool.Parse accepts only "true" or "false", in any case, and throws a FormatException for
		/// any other Optional value.
		/// </summary>
		private static bool IsOptional(XmlNode child)
		{
			bool optional = child.Attributes != null && child.Attributes["Optional"] != null && bool.Parse(child.Attributes["Optional"].Value);
			return optional;
		}

		/// <summary>
		/// The two attributes are checked independently. SuppressIfPresent excludes the child when
		/// its member has a value that is not a blank string. OnlyIfPresent excludes it when the
		/// member is null or a blank string.
		/// </summary>
		private bool IsIncluded(object obj, XmlNode child)
		{
			if (child.Attributes == null)
				return true;

			if (child.Attributes["SuppressIfPresent"] != null)
			{
				Type type;
				object value;
				GetTypeValue(obj, child.Attributes["SuppressIfPresent"].Value, out type, out value);
				if (value != null)
				{
					if (!(value is string) || ((string)value).Trim() != "")
						return false;
				}
			}
			if (child.Attributes["OnlyIfPresent"] != null)
			{
				Type type;
				object value;
				GetTypeValue(obj, child.Attributes["OnlyIfPresent"].Value, out type, out value);
				if (value == null || (value is string && ((string)value).Trim() == ""))
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Resolves the number, divides it by DivideBy if that is set, and formats it with the
		/// Format pattern. For example, 1500 with DivideBy "1000" and Format "0.0" gives 1.5.
		/// </summary>
		string HandleNumericDisplay(XmlNode node, object obj)
		{
			object value = obj;
			Type fromType = value != null ? value.GetType() : null;
			
			if (node.Attributes != null && node.Attributes["From"] != null)
				GetTypeValue(obj, node.Attributes["From"].Value, out fromType, out value);
	    	
	       	if (value == null)
			{
				if (!IsOptional(node))
	    			Error("Error in '" + node.OuterXml + "': From value not found and not optional");
		    	return "";
			}
			
			// The value itself goes through the current culture, while DivideBy is always parsed
			// with the invariant culture.
			double num = Convert.ToDouble(value);
			
			if (node.Attributes["DivideBy"] != null)
				num /= Convert.ToDouble(node.Attributes["DivideBy"].Value, CultureInfo.InvariantCulture);
			
			// The default pattern "0" rounds to a whole number, so 2.6 is shown as 3.
			string format = "0";
			
			if (node.Attributes["Format"] != null)
				format = node.Attributes["Format"].Value;
				
			return num.ToString(format);
		}

		/// <summary>
		/// Renders another phrase in place. An explicit Phrase attribute wins. Otherwise a
		/// PhraseReference value supplies the phrase Id and a new context object, and it can switch
		/// to the groups of another message type.
		/// </summary>
		LazyString HandleGetPhraseNode(Dictionary<string, Group> groups, XmlNode child, object obj)
		{
			object value = obj;
			Type fromType = value != null ? value.GetType() : null;
			
			if (child.Attributes != null && child.Attributes["From"] != null)
				GetTypeValue(obj, child.Attributes["From"].Value, out fromType, out value);
			
			LazyString walkOutput = LazyString.Empty;
			string phraseID = null;
			if (child.Attributes["Phrase"] != null)
				phraseID = child.Attributes["Phrase"].Value;
			else if (value is PhraseReference)
			{
				PhraseReference phraseRef = (PhraseReference)value;
				phraseID = phraseRef.Phrase;
				value = phraseRef.Context;
				// If phraseRef.Type names a message type that was never loaded, the dictionary
				// indexer throws.
				if (phraseRef.Type != null)
					groups = messageTypes[phraseRef.Type].groups;
			}
			if (phraseID == null)
				Error("No Phrase specified on '" + child.OuterXml + "'");
			else
			{
				if (!groups["Phrases"].ValuesById.ContainsKey(phraseID))
					Error("No Phrase node '" + phraseID + "'");
				else
				{
					walkOutput = GeneratePhraseFromGrammar(groups, groups["Phrases"], groups["Phrases"].ValuesById[phraseID], value, null);

			       	if (LogMessagePaths)
				       	LeaveNode(phraseID);
				}
			}
			return walkOutput;
		}
		
		/// <summary>
		/// Picks a group for the resolved value and renders its matching entry. For an array, the
		/// group is chosen from the runtime type of the first element and applied to each element.
		/// An empty array adds nothing.
		/// </summary>
		LazyString HandleLookupGroupNode(Dictionary<string, Group> groups, XmlNode node, object obj)
		{
			object value = obj;
			Type fromType = value != null ? value.GetType() : null;
			
			if (node.Attributes != null && node.Attributes["From"] != null)
				GetTypeValue(obj, node.Attributes["From"].Value, out fromType, out value);
			
			LazyString walkOutput = LazyString.Empty;
			// groupID is used only as the name recorded in the message path. It is the Group
			// attribute if present, otherwise the value's type name.
			string groupID = "";
	    	
	       	if (value == null)
			{
				if (!IsOptional(node))
	    			Error("Error in '" + node.OuterXml + "': From value not found and not optional");
		    	return LazyString.Empty;
			}
			
			if (node.Attributes["Group"] != null)
				groupID = node.Attributes["Group"].Value;
			else if (fromType != null)
				groupID = fromType.Name;
			
			Group group = null;
			
			if (fromType.IsArray)
			{
				// The value is treated as an object array, and an empty array renders nothing.
				if (((object[])value).Length != 0)
				{
					Type objType = ((object[])value)[0].GetType();
					
					group = SelectGroup(groups, node.Attributes["Group"], objType);
	
		    		if (group != null)
		    		{
						if (node.Attributes["Selector"] != null)
						{
							// FirstMatch stops at the first item whose Regexp entry matches.
							// GetRegexpString returns null when nothing matches, so items that
							// match no entry are skipped.
							if (node.Attributes["Selector"].Value == "FirstMatch")
							{
			    				if (group.Type == "Regexp")
								{
									foreach (object o in (object[])value)
									{
		    							LazyString grpStr = GetGroupString(groups, group, o);
										if (grpStr != null)
										{
											walkOutput += grpStr;
											break;
										}
									}
								}
								else
									Error("Error in '" + node.OuterXml + "': Node with a Selector=FirstMatch attribute must specify a Group of type Regexp");
				    		}
				    		else
				    			Error("Error in '" + node.OuterXml + "': Selector attribute value must be FirstMatch");				
						}
						else
						{
							// Without a Selector, every element that matches an entry is joined in
							// array order, and elements with no matching entry are skipped.
							foreach (object o in (object[])value)
							{
		    					LazyString grpStr = GetGroupString(groups, group, o);
								
								if (grpStr != null)
									walkOutput += grpStr;
							}
						}
	    			}
					else
					    Error("Error in '" + node.OuterXml + "': Group not found");										
				}
			}
			else
			{
    			// For a single value the group is chosen by the declared or runtime type in
    			// fromType.
    			group = SelectGroup(groups, node.Attributes["Group"], fromType);
	    		if (group != null)
	    		{
					LazyString groupStr = GetGroupString(groups, group, value);
          			if (groupStr != null)
						walkOutput += groupStr;
	    		}
				else
				    Error("Error in '" + node.OuterXml + "': Group not found");
				    
			}
			if (LogMessagePaths)
				LeaveNode(groupID);
			
			return walkOutput;
		}

		/// <summary>
		/// Builds a number string from the value's trailing characters using the Val pattern,
		/// aligned from the right, and looks it up in the same Digitexp group. In Val, D and d copy
		/// the value's digit at that place, 0-9 are inserted literally, and x skips that place.
		/// </summary>
		LazyString HandleDigitmatchNode(Dictionary<string, Group> groups, Group group, XmlNode node, object obj, Match match)
		{
			object value = obj;
			Type fromType = value != null ? value.GetType() : null;
			
			if (node.Attributes != null && node.Attributes["From"] != null)
				GetTypeValue(obj, node.Attributes["From"].Value, out fromType, out value);
			
		    if (value == null)
			{
				if (!IsOptional(node))
	    			Error("Error in '" + node.OuterXml + "': From value not found and not optional");
		    	return LazyString.Empty;
			}
	    	
		   	if (node.Attributes["Val"] == null || node.Attributes["Val"].Value == null || node.Attributes["Val"].Value.Length == 0)
			{
	    		Error("Error in '" + node.OuterXml + "': no Val attribute");
		    	return LazyString.Empty;
			}

			string val = node.Attributes["Val"].Value;
			string strValue = GetObjectAsString(value);

			// Right alignment needs the value to have at least as many characters as Val.
			if (val.Length > strValue.Length)
			{
	    		Error("Error in '" + node.OuterXml + "': Val attribute is longer than the value being processed ('" + strValue + "')");
				return LazyString.Empty;			
			}

	       	string matchedStr = "";
			bool matchDigit = false;

			// For example, value "205" with Val "d00" gives "200", and value "1234" with Val "Dx"
			// gives "3".
			for (int i = 0; i < val.Length; i++)
			{
				int vIndex = val.Length - i - 1;
				int sIndex = strValue.Length - i - 1;

				if (val[vIndex] == 'D' || val[vIndex] == 'd')
				{
					matchedStr = strValue[sIndex] + matchedStr;
					
					if (val[vIndex] == 'D')
						matchDigit = true;
				}
				else if (val[vIndex] >= '0' && val[vIndex] <= '9')
					matchedStr = val[vIndex] + matchedStr;
				else if (val[vIndex] != 'x')
				{
	    			Error(string.Format("Error in '{0}': Val attribute may only contain D, d, x and 0-9", node.OuterXml));
					return LazyString.Empty;
				}
			}
			
			// A D in Val forces output even when the digits are zero. Otherwise an all-zero result
			// such as "000" gives empty text. Because of short-circuiting, int.Parse runs only
			// when there was no D.
			if (matchDigit || int.Parse(matchedStr, CultureInfo.InvariantCulture) > 0)
			{
				// Lookup="False" returns the built digits as they are, without a group lookup.
				if (node.Attributes["Lookup"] != null && node.Attributes["Lookup"].Value == "False")
					return new LazyString(matchedStr);
					
				// Looking up the unchanged value would select the same Digitexp entry again and
				// recurse without end.
				if (matchedStr == strValue)
				{
					Error("Infinite loop processing '" + matchedStr + "' in '" + group.Name +"'");
					return new LazyString(matchedStr);
				}
				return GetDigitexpString(groups, group, GetObjectAsString(matchedStr));
			}

			return LazyString.Empty;
		}

		/// <summary>
		/// Inserts a named capture group, chosen by the node's Id, from the enclosing Regexp match.
		/// It can be spelled out letter by letter or passed through a group lookup. An unmatched or
		/// unknown capture name gives empty text.
		/// </summary>
		LazyString HandleMatchNode(Dictionary<string, Group> groups, Group group, XmlNode node, Match match)
		{
			if (match != null)
			{
				System.Text.RegularExpressions.Group g = match.Groups[node.Attributes["Id"].Value];
				if (g.Success)
				{                  
					if (node.Attributes["SplitInto"] != null && node.Attributes["SplitInto"].Value == "Letters")
						return new LazyString(GetLetters(g.Value));

					if (node.Attributes["Group"] != null)
					{
						// Captured text is a string, so with a Group attribute the lookup key
						// becomes "String>" plus that Id.
						Group grp = SelectGroup(groups, node.Attributes["Group"], Type.GetType("System.String"));
						if (grp != null)
						{
							LazyString groupStr = GetGroupString(groups, grp, g.Value);
							if (groupStr != null)
								return groupStr;
	    				}
	    				else
							Error("Error in '" + node.OuterXml + "': Group not found.");
					}
					else
						return new LazyString(g.Value);
				}
			}
			else
				Error("Error in '" + node.OuterXml + "': Node is not within a Regexp parent node.");
			return LazyString.Empty;
		}
		
		/// <summary>
		/// Renders a member's value as text. The path entry is recorded before the value is
		/// resolved, so it is logged even when the value turns out to be missing.
		/// </summary>
		string HandleGetStringNode(XmlNode node, object obj)
		{
			if (LogMessagePaths)
				LeaveNode("GetString");
			
			object value = obj;
			Type fromType = value != null ? value.GetType() : null;
			
			if (node.Attributes != null && node.Attributes["From"] != null)
				GetTypeValue(obj, node.Attributes["From"].Value, out fromType, out value);
   	
	       	if (value == null)
			{
				if (!IsOptional(node))
		    		Error("Error in '" + node.OuterXml + "': From value not found and not optional");
	    		return string.Empty;
			}
			
			string format = null;
           	if (node.Attributes["Format"] != null)
			{
				format = node.Attributes["Format"].Value;
				// Format is used only when the runtime type has ToString(string, IFormatProvider),
				// and then with the bundle's culture; otherwise it is ignored and plain ToString
				// is used.
				MethodInfo toStringFormat = value.GetType().GetMethod("ToString", new Type[] { typeof(string), typeof(IFormatProvider) });
				if (toStringFormat != null)
				{
					return (string)toStringFormat.Invoke(value, new object[] { format, m_bundleCulture });
				}
			}
    
	        return value.ToString();
		}

		/// <summary>
		/// With a name attribute the key is "TypeName&gt;Id". Without one, groups are scanned by
		/// element name, and when several share the name an error is raised in debug mode and the
		/// last one found is kept.
		/// </summary>
		Group SelectGroup(Dictionary<string, Group> groups, XmlAttribute nameAttr, Type objType)
		{
			Group group = null;
				
			// Integers and lazy strings are looked up as string groups, so a value of 7 uses the
			// "String" group.
			if (objType == Type.GetType("System.Int32") || objType == Type.GetType("Zennetia.GeoBase.Navigation.LazyString"))
				objType = Type.GetType("System.String");

			if (nameAttr != null)
			{
				string nameAttribute = nameAttr.Value;
				if (groups.ContainsKey(objType.Name + ">" + nameAttribute))
					group = groups[objType.Name + ">" + nameAttribute];
				else
					Error("No group with name '" + objType.Name + "' and Id '" + nameAttribute + "'");
			}
			else
			{
				foreach(Group g in groups.Values)
				{
					if (objType.Name == g.Name)
					{
				    	if (group != null)
				    		Error("Multiple groups with name '" + objType.Name + "': an Id must be specified");
						group = g;
					}
				}

				if (group == null)
					Error("No group with name '" + objType.Name + "'");
			}
			return group;
		}

		/// <summary>
		/// Regexp, Digitexp and NumericRange groups have their own matchers. Any other group
		/// matches an entry whose element name equals the value's text; for example, an enum value
		/// North selects &lt;North&gt;. Returns null, not empty text, when nothing matches, so
		/// callers can tell "no entry" from "empty entry".
		/// </summary>
		LazyString GetGroupString(Dictionary<string, Group> groups, Group group, object value)
		{
			if (group.Type == "Regexp")
				return GetRegexpString(groups, group, value);
          	
			if (group.Type == "Digitexp")
	        	return GetDigitexpString(groups, group, GetObjectAsString(value));

	       	if (group.Type == "NumericRange")
			   return GetNumericRangeString(groups, group, value);

			object subValue;
			// The From member chooses what is compared, but the entry is still rendered with the
			// whole value as context.
			if (!string.IsNullOrEmpty(group.From))
			{
				Type fromType;
				GetTypeValue(value, group.From, out fromType, out subValue);
			}
			else
				subValue = value;

			foreach(XmlNode n in group.Values)
			{
				if (n.Name == GetObjectAsString(subValue))
				{
					LazyString walkOutput = GeneratePhraseFromGrammar(groups, group, n, value, null);
					
					if (LogMessagePaths)
						LeaveNode(n.Name);
						
					return walkOutput;
				}
			}
			return null;
		}

		/// <summary>
		/// Entries with Min and/or Max match when min &lt;= value &lt;= max, both ends inclusive.
		/// The first matching entry in document order wins. An entry with neither attribute is the
		/// default, and it is used only when no range matches; for example, with 0–999 plus a
		/// default, 1500 uses the default.
		/// </summary>
		LazyString GetNumericRangeString(Dictionary<string, Group> groups, Group group, object value)
		{
			double subValue;
			if (!string.IsNullOrEmpty(group.From))
			{
				Type fromType;
				object obj;
				GetTypeValue(value, group.From, out fromType, out obj);
				subValue = Convert.ToDouble(obj);
			}
			else
				subValue = Convert.ToDouble(value);

			XmlNode defaultRange = null;
			
			foreach(XmlNode n in group.Values)
        	{
				double min = double.MinValue;
				double max = double.MaxValue;
				
				if (n.Attributes["Min"] != null)
					min = Convert.ToDouble(n.Attributes["Min"].Value, CultureInfo.InvariantCulture);
				if (n.Attributes["Max"] != null)
					max = Convert.ToDouble(n.Attributes["Max"].Value, CultureInfo.InvariantCulture);
				
				// When there are several defaults, the last one seen is used.
				if (min == double.MinValue && max == double.MaxValue)
					defaultRange = n;
				else if (subValue >= min && subValue <= max)
				{
					LazyString walkOutput = GeneratePhraseFromGrammar(groups, group, n, value, null);
					
					if (LogMessagePaths)
						LeaveNode("NumericRange");
						
					return walkOutput;
				}
			}
			
			if (defaultRange == null)
			{
				Error("No default NumericRange was specified. A default NumericRange is one without Min or Max attributes.");
				return LazyString.Empty;
			}

			LazyString result = GeneratePhraseFromGrammar(groups, group, defaultRange, value, null);
			
			if (LogMessagePaths)
				LeaveNode("NumericRange");
				
			return result;
		}
		
		/// <summary>
		/// Integers always use invariant digits. Other values use their own ToString, which may
		/// depend on the current culture.
		/// </summary>
		string GetObjectAsString(object value)
		{
			if (value is int)
				return ((int)value).ToString(CultureInfo.InvariantCulture);
			
			return value.ToString();
		}

		/// <summary>
		/// Finds the pattern of the same length as value that has the fewest X wildcards. Each X
		/// matches any character except '.', and other characters must match exactly. For value
		/// "17", the candidates "XX" and "1X" match, and "1X" wins with one wildcard.
		/// </summary>
		LazyString GetDigitexpString(Dictionary<string, Group> groups, Group group, string value)
		{
			int bestMatchValue = int.MaxValue;
			string bestMatch = null;
		    foreach(string pattern in group.ValuesByPattern.Keys)
		    {
	    		if (pattern.Length == value.Length)
	    		{
					bool matches = true;
					int matchVal = 0;
					
			        int index = 0;
	        		foreach(char c in pattern)
	        		{
						if (c != 'X' && c != value[index])
						{
				    		matches = false;
							break;
						}
						if (c == 'X' && value[index] == '.')
						{
							matches = false;
							break;
						}
						if (c == 'X')
							matchVal++;
						++index;
					}
			
					// Ties keep the pattern seen first, and an exact match with no wildcards ends
					// the search at once.
					if (matches && matchVal < bestMatchValue)
					{
						bestMatchValue = matchVal;
						bestMatch = pattern;						
						if (matchVal == 0)
							break;
					}
				}
			}
			
		    // bestMatchValue stays at int.MaxValue only when no pattern had the right length and
		    // matched.
		    if (bestMatchValue == int.MaxValue)
		    {
	    		Error("No digit match found for " + value);
		    	return LazyString.Empty;
		    }

		    XmlNode n = group.ValuesByPattern[bestMatch];
		   	// The matched text itself becomes the context for the chosen entry.
		   	return GeneratePhraseFromGrammar(groups, group, n, value, null);
		}
		
		/// <summary>
		/// Upper-cases the text and keeps only A–Z, each followed by a space, so "ab-1c" becomes "A
		/// B C ".
		/// </summary>
		string GetLetters(string value)
		{
			string v = "";
			string val = value.ToUpper();
			for (int i = 0; i < val.Length; i++)
			{
				char c = val[i];
				if (c >= 'A' && c <= 'Z')
					v = v + c + " ";
			}
			return v;
		}

		/// <summary>
		/// Chooses the entry with the lowest Order whose Pattern matches the value's text, or the
		/// text of the From member. It then renders that entry with the matched value and Match, so
		/// nested Match nodes can read named captures. Returns null when no entry matches.
		/// </summary>
		LazyString GetRegexpString(Dictionary<string, Group> groups, Group group, object obj)
		{
			int bestMatchOrder = int.MaxValue;
			XmlNode bestNode = null;
			Match bestMatch = null;
			object subValue = null;
			
			foreach (XmlNode n in group.Values)
			{
				if(n.Attributes["Pattern"] == null || n.Attributes["Pattern"].Value.Length == 0)
		    		Error("No Pattern in '" + n.OuterXml + "'");
				else
				{
					// Every entry with a pattern must have an integer Order attribute.
					int order = int.Parse(n.Attributes["Order"].Value.ToString(), CultureInfo.InvariantCulture);
					// Entries whose Order is not lower than the current best are skipped without
					// compiling their pattern, so on equal Order the earlier entry wins.
					if (order < bestMatchOrder)
					{
						Regex r;
						try
						{
							r = new Regex(n.Attributes["Pattern"].Value);
						}
						catch(ArgumentException e)
						{
							Error("Error in '" + n.Attributes["Pattern"].Value + "':" + e);
							continue;
						}
						
						object value = obj;
						
						if (n.Attributes["From"] != null)
						{
							Type valType;
							GetTypeValue(obj, n.Attributes["From"].Value, out valType, out value);
							if (value == null)
								continue;
							
							// For an array member each element is tried, and a later matching
							// element replaces an earlier one under the same Order.
							if (valType.IsArray)
							{
								foreach (object v in (object[])value)
								{
									string subStr = GetObjectAsString(v);
									
									Match m = r.Match(subStr);
									if (m.Success)
									{
										bestNode = n;
										bestMatch = m;
						    			bestMatchOrder = order;
						    			subValue = v;
					 	    		}
								}
								continue;
							}
						}
						
						string valStr = GetObjectAsString(value);
						
						Match match = r.Match(valStr);
						if (match.Success)
						{
							bestNode = n;
							bestMatch = match;
			    			bestMatchOrder = order;
			    			subValue = value;
						}
					}
				}						
			}
			
			if (bestNode == null)
				return null;

			return GeneratePhraseFromGrammar(groups, group, bestNode, subValue, bestMatch);
		}
		
		/// <summary>
		/// Resolves a member path such as "Road.Name" against obj by reflection, trying a field,
		/// then a property, then a parameterless method for each dotted segment. "this" returns obj
		/// itself. varType is the member's declared type, and a null obj or any null step gives
		/// null.
		/// </summary>
		void GetTypeValue(object obj, string varName, out Type varType, out object value)
		{
			if (obj == null)
			{
				varType = null;
				value = null;
				return;
			}

			Type objType = obj.GetType();
			
			string firstName = varName;
			string remainderName = null;
			
			value = null;
			varType = null;
						
			if (varName == "this")
			{
				varType = objType;
				value = obj;
				return;
			}
			
			if (varName.IndexOf(".") != -1)
			{
				firstName = varName.Substring(0, varName.IndexOf("."));
				remainderName = varName.Substring(varName.IndexOf(".") + 1);
			}

			FieldInfo f = objType.GetField(firstName, BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			if (f != null)
			{
				varType = f.FieldType;
				value = f.GetValue(obj);
			}
			else
			{
				PropertyInfo p = objType.GetProperty(firstName, BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (p != null)
				{
					varType = p.PropertyType;
					value = p.GetValue(obj, null);
				}
				else
				{
					MethodInfo m = objType.GetMethod(firstName, BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					
					if (m != null)
					{
						varType = m.ReturnType;
						value = m.Invoke(obj, null);
					}
					else
						Error(string.Format("Could not find requested member {0}.{1}", objType.FullName, firstName));
				}
			}

			if (value != null && remainderName != null)
			{
				// When a middle step is an array, the rest of the path is resolved on each
				// element, and the first non-null result wins. If every element gives null, the
				// result is null.
				if (value.GetType().IsArray)
				{
					foreach(object o in (object[])value)
					{
						Type newType;
						object theValue;
						GetTypeValue(o, remainderName, out newType, out theValue);
						if (theValue != null)
						{
							varType = newType;
							value = theValue;
							return;
						}
					}
					varType = null;
					value = null;
					return;
				}
				GetTypeValue(value, remainderName, out varType, out value);
			}
			return;
		}

		/// <summary>
		/// Each node found by the XPath becomes a Group keyed "Name" or "Name&gt;Id". Its element
		/// children are kept in document order in Values and indexed by their Id and Pattern
		/// attributes.
		/// </summary>
		void loadGroups(Dictionary<string, Group> groups, XmlDocument langDoc, string xpath)
		{
			XmlNodeList nodes = langDoc.SelectNodes(xpath);
			foreach (XmlNode node in nodes)
			{
				Group group = new Group(node.Name, node.Attributes["Type"] != null ? node.Attributes["Type"].Value : null, node.Attributes["From"] != null ? node.Attributes["From"].Value : null);

				string groupNS = node.Name;
				if (node.Attributes["Id"] != null)
					groupNS += ">" + node.Attributes["Id"].Value;
				// A duplicate key is reported, and when not in debug mode the later group is
				// dropped.
				if (groups.ContainsKey(groupNS))
				{
					Error("Duplicate group with name '" + node.Name + "' and Id '" + (node.Attributes["Id"] != null ? node.Attributes["Id"].Value : "") + "'.");
				}
				else
				{
					groups.Add(groupNS, group);
					foreach (XmlNode child in node.ChildNodes)
					{
						if (child.NodeType != XmlNodeType.Comment && child.NodeType != XmlNodeType.Text)
						{
							// An entry is added to Values before its Id is checked, so an entry
							// with a duplicate Id is still in Values but not in ValuesById.
							group.Values.Add(child);
							if (child.Attributes["Id"] != null)
							{
								if (group.ValuesById.ContainsKey(child.Attributes["Id"].Value))
								{
		   							Error("Multiple group entries with Id '" + child.Attributes["Id"].Value + "'");
									continue;
								}
								else
							      	group.ValuesById.Add(child.Attributes["Id"].Value, child);
							}
							if (child.Attributes["Pattern"] != null)
							{
								// For a duplicate Pattern, the first entry stays in
								// ValuesByPattern.
								if (group.ValuesByPattern.ContainsKey(child.Attributes["Pattern"].Value))
		   							Error("Multiple group entries with Pattern '" + child.Attributes["Pattern"].Value + "'");
							  	else
						      		group.ValuesByPattern.Add(child.Attributes["Pattern"].Value, child);
							}
						}
					}
				}
			}
		}
				
		/// <summary>
		/// Values keeps the entries in document order for name, regex and range matching.
		/// ValuesById serves phrase lookup, and ValuesByPattern serves Digitexp matching.
		/// </summary>
		public class Group
		{
			public List<XmlNode> Values;
			public Dictionary<string, XmlNode> ValuesById;
			public Dictionary<string, XmlNode> ValuesByPattern;
			public string Name;
			public string Type;
			public string From;
			
			public Group(string name, string type, string from)
			{
				Name = name;
				Type = type;
				From = from;
				Values = new List<XmlNode>();
			    ValuesById = new Dictionary<string, XmlNode>();
			    ValuesByPattern = new Dictionary<string, XmlNode>();
			}
		}
		
		/// <summary>
		/// Only runs of two or more spaces or tabs match, so a single tab between words is left as
		/// it is.
		/// </summary>
		private static Regex twoOrMoreSpaces = new Regex(@"[ \t][ \t]+", RegexOptions.Compiled);
		
		/// <summary>
		/// Gathers the distinct space-separated tokens from the direct text children of every entry
		/// in every Announcements group. The dictionary removes duplicates, and the indexer throws
		/// if no Announcements type was loaded.
		/// </summary>
		[Unobfuscated]
		internal List<string> ListAllFiles()
		{
			List<string> list = new List<string>();
			
			Dictionary<string, bool> dict = new Dictionary<string, bool>();
			foreach(Group g in messageTypes["Announcements"].groups.Values)
			{
				foreach (XmlNode n in g.Values)
				{
					foreach (XmlNode child in n.ChildNodes)
					{
						if (child.NodeType == System.Xml.XmlNodeType.Text)
						{
							foreach(string file in child.InnerText.Split(' '))
							{
								if (file.Length > 0)
									dict[file] = true;
							}
						}
					}
				}
			}
			foreach(string file in dict.Keys)
				list.Add(file);
			return list;
		}

		/// <summary>
		/// Wraps the path built so far in this node's name, so "B" becomes "A[B]" and an empty path
		/// becomes just "A".
		/// </summary>
		private void LeaveNode(string currentNode)
		{
			currentPath = currentNode + (currentPath.Length > 0 ? "[" + currentPath + "]": "");
		}
		
		/// <summary>
		/// The path being built during a logged render. GeneratePhraseFromGrammar resets it for
		/// each child and sets it to the joined child paths when it returns.
		/// </summary>
		internal string currentPath;

		class MessageType
		{
			public Dictionary<string, Group> groups = new Dictionary<string, Group>();
		}
		
		/// <summary>
		/// Starts as the invariant culture and is replaced by LoadXML only when the Cultures entry
		/// names a valid culture. It is used for formatted GetString output.
		/// </summary>
		protected System.Globalization.CultureInfo m_bundleCulture = System.Globalization.CultureInfo.InvariantCulture;
	}
}
