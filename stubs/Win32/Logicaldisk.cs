// STAND-IN for the WMI class ROOT\CIMV2\Win32_LogicalDisk (the System.Management wrapper that
// mgmtclassgen makes), which Mono cannot query. The drives come from DriveInfo, whose DriveType
// numbers are Win32_LogicalDisk's; a condition such as "drivetype = 3 OR drivetype = 4" keeps the
// drives of those types, and an empty one keeps them all.
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;

namespace Fenrinix.Win32.ROOT.CIMV2.Win32
{
	public class Logicaldisk
	{
		private readonly string description;
		private readonly string name;

		private Logicaldisk(DriveInfo drive)
		{
			switch (drive.DriveType)
			{
				case DriveType.Removable: description = "Removable Disk"; break;
				case DriveType.Fixed: description = "Local Fixed Disk"; break;
				case DriveType.Network: description = "Network Connection"; break;
				case DriveType.CDRom: description = "CD-ROM Disc"; break;
				case DriveType.Ram: description = "RAM Disk"; break;
				default: description = string.Empty; break;
			}
			// Like WMI's DeviceID, the name has no trailing separator: "C:\" gives "C:", "/" gives "".
			name = drive.Name.TrimEnd('\\', '/');
		}

		public string Description
		{
			get { return description; }
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The scope is ignored: there is only this machine.
		/// </summary>
		public static Logicaldisk[] GetInstances(ManagementScope scope, string condition)
		{
			List<int> types = new List<int>();
			foreach (Match match in Regex.Matches(condition ?? string.Empty, @"drivetype\s*=\s*(\d+)", RegexOptions.IgnoreCase))
				types.Add(int.Parse(match.Groups[1].Value));

			List<Logicaldisk> result = new List<Logicaldisk>();
			foreach (DriveInfo drive in DriveInfo.GetDrives())
				if (types.Count == 0 || types.Contains((int)drive.DriveType))
					result.Add(new Logicaldisk(drive));
			return result.ToArray();
		}
	}
}
