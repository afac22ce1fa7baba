/*
 * Registers font-family styles for Label, Span and Button in a resource dictionary and picks the
 * font names for each platform. ConstructResourceDictionary fills the shared type map and must run
 * before GetStyle's fallback, which reads that map. Each type gets an implicit default style plus
 * bold and semibold styles keyed by type name and style name. GetFontFamily chooses SF Pro faces
 * on iOS and Roboto faces elsewhere.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
	public class StyleHelper
	{
		public enum FontStyle
		{
			DefaultStyle,
			BoldStyle,
			SemiBoldStyle
		}

		public enum UIElementType
		{
			Label,
			Button,
			Span
		}

		/// <summary>
		/// Filled by ConstructResourceDictionary; also read by SetUpComponentStyles and by
		/// GetStyle's fallback.
		/// </summary>
		public static readonly Dictionary<UIElementType, Type> __uiElementTypeMap = new Dictionary<UIElementType, Type>();

		public static void ConstructResourceDictionary(ResourceDictionary resources)
		{
			// Dictionary.Add throws on duplicate keys, so a second call throws ArgumentException
			// here.
			__uiElementTypeMap.Add(UIElementType.Label, typeof(Label));
			__uiElementTypeMap.Add(UIElementType.Span, typeof(Span));
			__uiElementTypeMap.Add(UIElementType.Button, typeof(Button));

			resources = SetUpComponentStyles(resources, UIElementType.Label);
			resources = SetUpComponentStyles(resources, UIElementType.Span);
			resources = SetUpComponentStyles(resources, UIElementType.Button);
		}

		public static ResourceDictionary SetUpComponentStyles(ResourceDictionary resources, UIElementType componentType) {
			// Reflection check: styles are added only when the mapped type has a FontFamily
			// property.
			if (__uiElementTypeMap[componentType] != null && __uiElementTypeMap[componentType].GetProperty("FontFamily") != null) {
				Style defaultStyle = new Style(__uiElementTypeMap[componentType]) { ApplyToDerivedTypes = true };
				defaultStyle.Setters.Add(new Setter() {
					Property = Label.FontFamilyProperty,
					Value = GetFontFamily(FontStyle.DefaultStyle)
				});

				Style boldStyle = new Style(__uiElementTypeMap[componentType]) { ApplyToDerivedTypes = true };
				boldStyle.Setters.Add(new Setter() {
					Property = Label.FontFamilyProperty,
					Value = GetFontFamily(FontStyle.BoldStyle)
				});

				Style semiBoldStyle = new Style(__uiElementTypeMap[componentType]) { ApplyToDerivedTypes = true };
				semiBoldStyle.Setters.Add(new Setter() {
					Property = Label.FontFamilyProperty,
					Value = GetFontFamily(FontStyle.SemiBoldStyle)
				});

				// Added without a key, the default style becomes the implicit style for this type
				// and its subclasses.
				resources.Add(defaultStyle);
				// The key joins type name and style name, for example "LabelSemiBoldStyle".
				resources.Add(componentType.ToString() + FontStyle.SemiBoldStyle.ToString(), semiBoldStyle);
				resources.Add(componentType.ToString() + FontStyle.BoldStyle.ToString(), boldStyle);
			}

			return resources;
		}

		public static Style GetStyle(FontStyle style, UIElementType componentType)
		{
			// For example Button with BoldStyle gives "ButtonBoldStyle". DefaultStyle gives a key
			// such as "LabelDefaultStyle", which is never registered, so it always ends up in the
			// fallback branch.
			string defaultStylePath = componentType.ToString() + style.ToString();

			if (Application.Current.Resources.ContainsKey(defaultStylePath))
			{
				return Application.Current.Resources[defaultStylePath] as Style;
			}
			else
			{
				// Builds a new default-font style on each call instead of caching one.
				Style defaultStyle = new Style(__uiElementTypeMap[componentType]) { ApplyToDerivedTypes = true };
				defaultStyle.Setters.Add(new Setter()
				{
					Property = Label.FontFamilyProperty,
					Value = GetFontFamily(FontStyle.DefaultStyle)
				});

				return defaultStyle;
			}
		}

		public static string GetFontFamily(FontStyle style)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				switch (style)
				{
					case FontStyle.SemiBoldStyle:
						return "SFPro-SemiBold";
					case FontStyle.BoldStyle:
						return "SFPro-Bold";
					default:
						return "SFPro";
				}
			}
			else
			{
				switch (style)
				{
					case FontStyle.SemiBoldStyle:
						return "Roboto-Medium";
					case FontStyle.BoldStyle:
						return "Roboto-Bold";
					default:
						return "Roboto-Regular";
				}
			}
		}
	}
}
