// Stand-in for IWshRuntimeLibrary (Windows Script Host object model), which can't be had here.
// Only what 010's Install64 calls: new WshShell(), CreateShortcut(path) and the shortcut's
// TargetPath, Description, IconLocation, WorkingDirectory and Save(). The shortcut is a shell
// link file (.lnk): the link target as a local base path, the description, working folder and
// icon as its strings. CreateShortcut of an existing file starts from the values saved in it.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string Description { get; set; }
		string FullName { get; }
		string IconLocation { get; set; }
		string TargetPath { get; set; }
		string WorkingDirectory { get; set; }
		void Save();
	}

	public class WshShell
	{
		/// <summary>
		/// The shortcut saved at pathLink; its values are those of the file when it exists.
		/// </summary>
		public object CreateShortcut(string pathLink)
		{
			WshShortcut shortcut = new WshShortcut(Path.GetFullPath(pathLink));
			if (File.Exists(shortcut.FullName))
				shortcut.Load();
			return shortcut;
		}
	}

	internal class WshShortcut : IWshShortcut
	{
		// the shell link header's class id, flags and sizes
		private static readonly Guid	LinkClsid			= new Guid("00021401-0000-0000-C000-000000000046");
		private const int				HeaderSize			= 0x4C;
		private const uint				HasLinkTargetIDList	= 0x01;
		private const uint				HasLinkInfo			= 0x02;
		private const uint				HasName				= 0x04;
		private const uint				HasRelativePath		= 0x08;
		private const uint				HasWorkingDir		= 0x10;
		private const uint				HasArguments		= 0x20;
		private const uint				HasIconLocation		= 0x40;
		private const uint				IsUnicode			= 0x80;
		private const int				DriveFixed			= 3;
		private const int				ShowNormal			= 1;

		private string	description			= string.Empty;
		private string	fullName;
		private string	iconLocation		= string.Empty;
		private string	targetPath			= string.Empty;
		private string	workingDirectory	= string.Empty;

		internal WshShortcut(string fullName)
		{
			this.fullName = fullName;
		}

		public string Description		{ get { return description; }		set { description = value ?? string.Empty; } }
		public string FullName			{ get { return fullName; } }
		public string IconLocation		{ get { return iconLocation; }		set { iconLocation = value ?? string.Empty; } }
		public string TargetPath		{ get { return targetPath; }		set { targetPath = value ?? string.Empty; } }
		public string WorkingDirectory	{ get { return workingDirectory; }	set { workingDirectory = value ?? string.Empty; } }

		/// <summary>
		/// Writes the link file; its folder must exist.
		/// </summary>
		public void Save()
		{
			string	iconPath	= iconLocation;
			int		iconIndex	= 0;
			int		comma		= iconLocation.LastIndexOf(',');
			if (comma > 0 && int.TryParse(iconLocation.Substring(comma + 1), out iconIndex))
				iconPath = iconLocation.Substring(0, comma);

			uint flags = IsUnicode;
			if (targetPath.Length > 0)			flags |= HasLinkInfo;
			if (description.Length > 0)			flags |= HasName;
			if (workingDirectory.Length > 0)	flags |= HasWorkingDir;
			if (iconPath.Length > 0)			flags |= HasIconLocation;

			using (BinaryWriter writer = new BinaryWriter(File.Create(fullName)))
			{
				writer.Write(HeaderSize);
				writer.Write(LinkClsid.ToByteArray());
				writer.Write(flags);
				writer.Write(0);					// file attributes
				writer.Write(new byte[24]);			// creation, access and write times
				writer.Write(0);					// file size
				writer.Write(iconIndex);
				writer.Write(ShowNormal);
				writer.Write(new byte[12]);			// hot key and reserved

				if ((flags & HasLinkInfo) != 0)
				{
					byte[]	basePath	= Encoding.Default.GetBytes(targetPath + "\0");
					int		volumeSize	= 0x11;		// volume id header and an empty label
					int		baseOffset	= 0x1C + volumeSize;
					writer.Write(baseOffset + basePath.Length + 1);	// link info size
					writer.Write(0x1C);								// link info header size
					writer.Write(1);								// volume id and local base path
					writer.Write(0x1C);								// volume id offset
					writer.Write(baseOffset);						// local base path offset
					writer.Write(0);								// no network link
					writer.Write(baseOffset + basePath.Length);		// common path suffix offset
					writer.Write(volumeSize);
					writer.Write(DriveFixed);
					writer.Write(0);								// drive serial number
					writer.Write(0x10);								// volume label offset
					writer.Write((byte) 0);							// empty label
					writer.Write(basePath);
					writer.Write((byte) 0);							// empty common path suffix
				}

				if ((flags & HasName) != 0)			WriteString(writer, description);
				if ((flags & HasWorkingDir) != 0)	WriteString(writer, workingDirectory);
				if ((flags & HasIconLocation) != 0)	WriteString(writer, iconPath);
				writer.Write(0);					// terminal block
			}
		}

		/// <summary>
		/// Reads the values of the link file this shortcut stands for.
		/// </summary>
		internal void Load()
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(fullName)))
			{
				if (reader.ReadInt32() != HeaderSize || new Guid(reader.ReadBytes(16)) != LinkClsid)
					throw new InvalidDataException("'" + fullName + "' is no shortcut file");
				uint flags = reader.ReadUInt32();
				reader.ReadBytes(32);
				int iconIndex = reader.ReadInt32();
				reader.ReadBytes(16);

				if ((flags & HasLinkTargetIDList) != 0)
					reader.ReadBytes(reader.ReadUInt16());
				if ((flags & HasLinkInfo) != 0)
				{
					byte[]	linkInfo	= reader.ReadBytes(reader.ReadInt32() - 4);
					int		linkFlags	= BitConverter.ToInt32(linkInfo, 4);
					if ((linkFlags & 1) != 0)
						targetPath = ReadAnsi(linkInfo, BitConverter.ToInt32(linkInfo, 12) - 4) + ReadAnsi(linkInfo, BitConverter.ToInt32(linkInfo, 20) - 4);
				}

				bool unicode = (flags & IsUnicode) != 0;
				if ((flags & HasName) != 0)			description			= ReadString(reader, unicode);
				if ((flags & HasRelativePath) != 0)	ReadString(reader, unicode);
				if ((flags & HasWorkingDir) != 0)	workingDirectory	= ReadString(reader, unicode);
				if ((flags & HasArguments) != 0)	ReadString(reader, unicode);
				if ((flags & HasIconLocation) != 0)	iconLocation		= ReadString(reader, unicode) + (iconIndex != 0 ? "," + iconIndex : string.Empty);
			}
		}

		private static string ReadAnsi(byte[] bytes, int offset)
		{
			int end = Array.IndexOf(bytes, (byte) 0, offset);
			return Encoding.Default.GetString(bytes, offset, end - offset);
		}

		private static string ReadString(BinaryReader reader, bool unicode)
		{
			int count = reader.ReadUInt16();
			return unicode ? Encoding.Unicode.GetString(reader.ReadBytes(2 * count)) : Encoding.Default.GetString(reader.ReadBytes(count));
		}

		private static void WriteString(BinaryWriter writer, string value)
		{
			writer.Write((ushort) value.Length);
			writer.Write(Encoding.Unicode.GetBytes(value));
		}
	}
}
