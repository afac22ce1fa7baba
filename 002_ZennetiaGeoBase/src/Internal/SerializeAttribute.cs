namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Use to specify when a field with a specific name should be used and under what conditions. 
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property,
        AllowMultiple = false, Inherited = true)]
    public class SerializeAttribute : System.Attribute
    {
        /// <summary>
        /// Setting the name to serialize the variable under.
        /// </summary>
        public string SerializeAs;

        /// <summary>
        /// This gives "2147483647.2147483647.2147483647.2147483647", so an unset StopAtVersion lies
        /// above every real version.
        /// </summary>
        internal static string MaxPossibleVersion = string.Format("{0}.{0}.{0}.{0}", int.MaxValue);

        internal System.Version m_StartAtVersion = new System.Version(0, 0, 0, 0);
        internal System.Version m_StopAtVersion = new System.Version(MaxPossibleVersion);

        public SerializeAttribute()
        {
        }

        public SerializeAttribute(string serializeAs)
        {
            SerializeAs = serializeAs;
        }

        /// <summary>
        /// Version of the data from which this field is present.
        /// Measured as "A.B.C.D"
        /// </summary>
        public string StartAtVersion
        {
            get { return m_StartAtVersion.ToString(); }
            // System.Version needs two to four parts here. A null or malformed string throws from
            // the attribute setter.
            set { m_StartAtVersion = new System.Version(value); }
        }

        /// <summary>
        /// Version when this field is removed.
        /// Measured as "A.B.C.D"
        /// </summary>
        public string StopAtVersion
        {
            get { return m_StopAtVersion.ToString(); }
            set { m_StopAtVersion = new System.Version(value); }
        }

        public GeoStreamMode OnlyIf { get; set; }
    }
}
