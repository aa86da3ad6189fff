/*
 * Describes a LUN: where it sits by volume, qtree and path, its serial number, layout type, space
 * reservation, four size figures and online state. Everything is set once through the public
 * constructor, since the setters are private. ToString treats the sizes as byte counts and prints
 * them in gigabytes through Sizes.Convert.
 */
using System;
using System.Linq;
using System.Text;

namespace AlbeZo.data
{
    /// <summary>
    /// Represents a LUN on an OnTap filer or OnTapVServer.
    /// </summary>
    /// <seealso cref="ElsatraVolume"/>
    [Serializable]
    public class ElsatraLun : ElsatraObject
    {
        public String VolumeName { get; private set; }
        public String QtreeName { get; private set; }
        public String Path { get; private set; }
        public String SerialNumber { get; private set; }
        public MultiProtocolTypes MultiProtocolType { get; private set; }
        public bool IsSpaceReserved { get; private set; }
        public long TotalSize { get; private set; }
        public long UsedSize { get; private set; }
        public long AvailableSize { get; private set; }
        public long MaxResizeSize { get; private set; }
        public bool Online { get; private set; }
        
        /// <summary>
        /// name goes to the base object; the other arguments map one-to-one onto the properties,
        /// with serial stored in SerialNumber.
        /// </summary>
        public ElsatraLun(String name, String volumeName, String qtreeName, String path, String serial,
            MultiProtocolTypes type, bool isSpaceReserved, long totalSize, long usedSize, long availableSize,
            long maxResizeSize, bool online)
            : base(name)
        {
            VolumeName = volumeName;
            QtreeName = qtreeName;
            Path = path;
            SerialNumber = serial;
            MultiProtocolType = type;
            TotalSize = totalSize;
            UsedSize = usedSize;
            AvailableSize = availableSize;
            MaxResizeSize = maxResizeSize;
            Online = online;
            IsSpaceReserved = isSpaceReserved;
        }

        /// <summary>
        /// Volume, qtree, space reservation and online state are left out of the text.
        /// </summary>
        public override String ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append("ElsatraLun[");
            b.Append("name=");
            b.Append(Name);
            b.Append(", ");
            b.Append("path=");
            b.Append(Path);
            b.Append(", ");
            b.Append("serial number=");
            b.Append(SerialNumber);
            b.Append(", ");
            b.Append("multiprotocol type=");
            b.Append(MultiProtocolType);
            b.Append(", ");
            b.Append("total size=");
            // Sizes.Convert returns a double, so a size that is not a whole number of gigabytes
            // prints with a fractional part.
            b.Append(Sizes.Convert(TotalSize, Size.BYTE, Size.GIGABYTE));
            b.Append(", ");
            b.Append("used size=");
            b.Append(Sizes.Convert(UsedSize, Size.BYTE, Size.GIGABYTE));
            b.Append(", ");
            b.Append("available size=");
            b.Append(Sizes.Convert(AvailableSize, Size.BYTE, Size.GIGABYTE));
            b.Append(", ");
            b.Append("max resize size=");
            b.Append(Sizes.Convert(MaxResizeSize, Size.BYTE, Size.GIGABYTE));
            b.Append("]");

            return b.ToString();
        }

        /// <summary>
        /// LUN layout types.
        /// </summary>
        public enum MultiProtocolTypes
        {
            /// <summary>
            /// Members take the values 0 upward in the order declared, and the class is
            /// [Serializable], so reordering or inserting members changes what stored numbers mean.
            /// </summary>
            AIX,
            HPUX,
            HYPER_V,
            IMAGE,
            LINUX,
            NETWARE,
            OPENVMS,
            SOLARIS,
            SOLARIS_EFI,
            VID,
            XEN,
            VMWARE,
            WINDOWS,
            WINDOWS_2008,
            WINDOWS_GPT
        };
    }
}
