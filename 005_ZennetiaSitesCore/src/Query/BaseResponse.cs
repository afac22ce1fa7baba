/*
 * Base for service responses. It holds errors and timing, stamps outgoing JSON with this
 * assembly's version, and keeps the version read from incoming JSON separately.
 */
using System;
using System.Linq;
using System.Reflection;
using NuGet.Versioning;
using Zennetia.Sites.Core.Serialization;

namespace Zennetia.Sites.Core.Query
{
	public class BaseResponse : IBaseResponse
	{
		private SemanticVersion _version;

		static BaseResponse()
		{
			var infoVersion =
				Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
				as AssemblyInformationalVersionAttribute[];

			if (infoVersion != null && infoVersion.Any())
			{
				try
				{
					ApiVersion = SemanticVersion.Parse(infoVersion[0].InformationalVersion);
				}
				catch (Exception)
				{
					var version = typeof(BaseResponse).Assembly.GetName().Version;
					ApiVersion = new SemanticVersion(version.Major, version.Minor, version.Revision, "assembly");
				}
			}
		}

		[Newtonsoft.Json.JsonIgnore]
		public static SemanticVersion ApiVersion
		{
			get;
			internal set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "errors", ItemConverterType = typeof(SitesErrorConverter),
			NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Query.ISitesError[] Errors
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonIgnore]
		public SemanticVersion DataVersion
		{
			get { return _version ?? ApiVersion; }
		}

		[Newtonsoft.Json.JsonProperty("version", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[Newtonsoft.Json.JsonConverter(typeof(Serialization.SemanticVersionConverter))]
		public SemanticVersion SerializedVersion
		{
			get { return ApiVersion; }
			set { _version = value;  }
		}

		[Newtonsoft.Json.JsonProperty("requestProcessingTimeMs", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public double? RequestProcessingTimeMs
		{
			get;
			set;
		}

		/// <summary>
		/// Replaces a null Errors with an empty array; overrides call this first, then fill their
		/// own members.
		/// </summary>
		public virtual void InitialiseMembersIfNull()
		{
			if (Errors == null)
			{
				Errors = new ISitesError[0];
			}
		}

		public bool HasError()
		{
			return Errors != null && Errors.Length > 0;
		}
	}
}
