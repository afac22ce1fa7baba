using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Internal;
using System.Text;
using Zennetia.GeoBase.IO;

namespace Zennetia.GeoBase.Traffic
{
    /// <summary>
    /// Class to convert a one way link id to a list of TMC code strings
    /// based on the tmcInfo.gbd because there can be different TMC code
    /// for a link.
    /// </summary>
    public class LinkIdToTMC
    {
        private BTree bt;

        /// <summary>
        /// Constructor to open and maintain the tmcInfo.gbd
        /// </summary>
        public LinkIdToTMC()
        {
            string btreeFileName = "tmcInfo.gbd";
            bt = new BTree(btreeFileName);
        }

        /// <summary>
        /// Get list of TMC code for specified link_id. Returns an empty
        /// array if no TMC code info is associated with the link.
        /// </summary>
        /// <param name="link_id"></param>
        public String[] GetTMCForLink(ulong link_id)
        {
            return GetTMCInt(link_id, UnPackTMC);
        }

        /// <summary>
        /// Every code found is passed through the unpack function when one is given, otherwise its
        /// decimal value is kept.
        /// </summary>
        private unsafe String[] GetTMCInt(ulong link_id,
                                   UnPackFunction unpack)
        {
            // The licence check runs before any lookup, so an unlicensed call throws instead of
            // returning an empty array.
            GeoBaseLicense.CheckCanUseTraffic();

            List<String> res = new List<string>();
            BTreeResult cb = delegate(IntPtr btree,
                                      IntPtr data,
                                      object o)
            {
                uint* value = (uint*)data.ToPointer();

                // Bit 16 set means another code follows in the stored run; the last code of the
                // run has it clear.
                while (((*value >> 16) & 1) == 1)
                {
                    uint v = *value;
                    // Clearing the continuation bit by subtraction works only because the loop has
                    // just checked it is set.
                    v -= 65536;
                    value++;
                    String query = v.ToString();
                    if (unpack != null)
                        query = unpack(v);
                    res.Add(query);
                }
                String tmc = (*value).ToString();
                if (unpack != null)
                    tmc = unpack(*value);
                res.Add(tmc);
            };

            // The result stays empty when the tree has no entry for the link.
            bt.Query(link_id, cb, null);
            return res.ToArray();
        }

        private delegate String UnPackFunction(uint tmc);

        /// <summary>
        /// static helper function to convert a packed TMC code to an
        /// eight character one.
        /// </summary>
        /// <param name="packed"></param>
        public static String UnPackTMC(uint packed)
        {
            StringBuilder tmccode = new StringBuilder();

            // Layout of the packed value: bits 31-30 sign, 29-26 table, 25-19 segment, 18-17 event
            // direction, 16-0 location.
            uint dir = (packed >> 30) & 0x3;
            uint table = (packed >> 26) & 0xF;
            uint segment = (packed >> 19) & 0x7F;
            Byte event_direction = (byte)((packed >> 17) & 0x3);
            uint location = packed & 0x1FFFF;

            // A sign value of 0 or 3 adds no prefix, so the result is then one character shorter.
            if (dir == 0x1)
                tmccode.Append("-");
            else if (dir == 0x2)
                tmccode.Append("+");

            // The table is written in hex, one digit since it holds at most 0xF.
            tmccode.Append(table.ToString("x")); //gets hex representation
            // The segment is padded to two decimal digits; values 100 to 127 give three and shift
            // the rest of the string.
            tmccode.Append(segment.ToString("d2"));

            switch (event_direction)
            {
                case 0x0:
                    tmccode.Append("+");
                    break;
                case 0x1:
                    tmccode.Append("-");
                    break;
                case 0x2:
                    tmccode.Append("P");
                    break;
                case 0x3:
                    tmccode.Append("N");
                    break;
            }

            // The location is padded to five digits; values above 99999 give six.
            tmccode.Append(location.ToString("d5"));

            return tmccode.ToString();
        }

        /// <summary>
        /// static helper function to convert a TMC code string to its
        /// packed form.
        /// </summary>
        /// <param name="tmccode"></param>
        public static uint PackTMC(String tmccode)
        {
            uint tmc = 0;
            int offset = 0;

            // set direction bits
            if (tmccode[0].Equals('+'))
            {
                offset = 1;
                tmc |= 0x80000000;
            }
            else if (tmccode[0].Equals('-'))
            {
                offset = 1;
                tmc |= 0x40000000;
            }

            // set table info (stored in hex)
            ushort info = ushort.Parse(tmccode.Substring(offset, 1),
                                       System.Globalization.NumberStyles.AllowHexSpecifier);

            // The segment is read as exactly two digits after the table digit.
            ushort segment = ushort.Parse(tmccode.Substring(1 + offset, 2));

            byte event_direction = 0;
            // Only the event character is case-insensitive; 'p' and 'n' are accepted.
            switch (tmccode.ToUpper()[3 + offset])
            {
                case '+':
                    event_direction = 0x0;
                    break;
                case '-':
                    event_direction = 0x1;
                    break;
                case 'P':
                    event_direction = 0x2;
                    break;
                case 'N':
                    event_direction = 0x3;
                    break;
                default:
                    throw new Exception("TMC Code Format incompatible!");
            }

            // Exactly five location digits are read; a shorter string throws from Substring.
            uint location = uint.Parse(tmccode.Substring(4 + offset, 5));

            // Additions act as ORs only while each field fits its bit width; an oversized field
            // spills into the next one.
            tmc += (uint)info << 26;
            tmc += (uint)segment << 19;
            tmc += (uint)event_direction << 17;
            tmc += location;

            return tmc;
        }

        /// <summary>
        /// static helper function to reverse the direction
        /// </summary>
        /// <param name="orgTMC"></param>
        public static uint ReverseTMCCode(uint orgTMC)
        {
            // Only the top two bits change; all lower fields are kept.
            uint direction = (orgTMC >> 30) & 0x0003;
            uint newDir = 0x0000;

            // Sign values 0 and 3 both map to 0, so reversing such a code clears its sign.
            if (direction == 0x0001)
                newDir = 0x0002;
            else if (direction == 0x0002)
                newDir = 0x0001;

            uint retTMC = orgTMC;
            retTMC &= 0x3FFFFFFF;
            retTMC |= newDir << 30;
            return retTMC;
        }
    }
}
