// Stand-in for the MediaInfo .NET wrapper (MediaInfoLib.MediaInfo): only the members the project
// calls, handing the work on to the system's libmediainfo (Debian's libmediainfo0v5) through its
// narrow-character C entry points.
using System;
using System.Runtime.InteropServices;

namespace MediaInfoLib
{
    public enum StreamKind { General, Video, Audio, Text, Other, Image, Menu }

    public enum InfoKind { Name, Text, Measure, Options, NameText, MeasureText, Info, HowTo }

    public class MediaInfo
    {
        const string Lib = "libmediainfo.so.0";
        [DllImport(Lib)] static extern IntPtr MediaInfoA_New();
        [DllImport(Lib)] static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport(Lib)] static extern UIntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string fileName);
        [DllImport(Lib)] static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(Lib)] static extern IntPtr MediaInfoA_GetI(IntPtr handle, UIntPtr streamKind, UIntPtr streamNumber, UIntPtr parameter, UIntPtr kindOfInfo);
        [DllImport(Lib)] static extern IntPtr MediaInfoA_Get(IntPtr handle, UIntPtr streamKind, UIntPtr streamNumber, [MarshalAs(UnmanagedType.LPStr)] string parameter, UIntPtr kindOfInfo, UIntPtr kindOfSearch);
        [DllImport(Lib)] static extern IntPtr MediaInfoA_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string option, [MarshalAs(UnmanagedType.LPStr)] string value);

        readonly IntPtr handle;

        // The project asks by parameter number, numbered as in the library version it was written for; the
        // numbering moves between versions, so the numbers it sends are asked by name, named from its own
        // labels and parsers ("" = a field this library does not report).
        static readonly System.Collections.Generic.Dictionary<string, string> Names = new System.Collections.Generic.Dictionary<string, string>
        {
            { "General47", "FileSize/String" }, { "General76", "Format/Info" }, { "General81", "Format" }, { "General85", "File_Modified_Date" },
            { "General87", "" }, { "General93", "" }, { "General114", "Format_Profile" }, { "General115", "ID" }, { "General147", "Director" },
            { "General152", "Description" }, { "General157", "Duration/String" }, { "General168", "Copyright" }, { "General179", "Track" },
            { "General183", "Title" }, { "General186", "Country" }, { "General200", "Encoded_Application" }, { "General201", "Encoded_Date" },
            { "General206", "Recorded_Date" }, { "General208", "File_Created_Date" }, { "General231", "Album" }, { "General259", "UniqueID" },
            { "Video12", "CodecID" }, { "Video42", "Duration/String" }, { "Video68", "Format" }, { "Video75", "Format/Info" },
            { "Video78", "FrameRate/String" }, { "Video85", "Width" }, { "Video86", "Width/String" }, { "Video89", "Height" },
            { "Video90", "Height/String" }, { "Video98", "DisplayAspectRatio/String" }, { "Video108", "Compression_Mode/String" },
            { "Video125", "BitDepth/String" }, { "Video148", "Format_Settings" },
            { "Audio12", "StreamSize/String" }, { "Audio18", "BitRate/String" }, { "Audio37", "Duration/String" }, { "Audio61", "Duration/String3" },
            { "Audio63", "SamplingRate/String" }, { "Audio65", "Channel(s)/String" }, { "Audio72", "Format/Info" }, { "Audio77", "CodecID" },
            { "Audio81", "Format_Settings" }, { "Audio110", "Format_Settings" },
            { "Image13", "Format/Info" }, { "Image32", "Width/String" }, { "Image33", "Width" }, { "Image34", "Height/String" },
            { "Image35", "Height" }, { "Image39", "BitDepth/String" },
        };

        public MediaInfo()
        {
            try { handle = MediaInfoA_New(); }
            catch (DllNotFoundException) { handle = IntPtr.Zero; }
            catch (EntryPointNotFoundException) { handle = IntPtr.Zero; }
        }

        ~MediaInfo() { if (handle != IntPtr.Zero) MediaInfoA_Delete(handle); }

        static string Text(IntPtr p) { return p == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(p); }

        public int Open(string fileName)
        {
            if (handle == IntPtr.Zero) return 0;
            // Backslashes become slashes where the separator is '/', so c:\v\a.ts reaches
            // libmediainfo as c:/v/a.ts. MediaInfo's own wrapper passes the file name on
            // unchanged.
            string path = System.IO.Path.DirectorySeparatorChar == '/' ? fileName.Replace('\\', '/') : fileName;
            return (int)MediaInfoA_Open(handle, path);
        }

        public void Close() { if (handle != IntPtr.Zero) MediaInfoA_Close(handle); }

        public string Get(StreamKind streamKind, int streamNumber, int parameter, InfoKind kindOfInfo)
        {
            if (handle == IntPtr.Zero) return "";
            string name;
            if (Names.TryGetValue(streamKind.ToString() + parameter, out name))
                return name.Length == 0 ? "" : Text(MediaInfoA_Get(handle, (UIntPtr)(uint)streamKind, (UIntPtr)(uint)streamNumber, name, (UIntPtr)(uint)kindOfInfo, (UIntPtr)(uint)InfoKind.Name));
            return Text(MediaInfoA_GetI(handle, (UIntPtr)(uint)streamKind, (UIntPtr)(uint)streamNumber, (UIntPtr)(uint)parameter, (UIntPtr)(uint)kindOfInfo));
        }

        public string Get(StreamKind streamKind, int streamNumber, int parameter) { return Get(streamKind, streamNumber, parameter, InfoKind.Text); }

        public string Option(string option, string value)
        {
            if (handle == IntPtr.Zero) return "";
            return Text(MediaInfoA_Option(handle, option, value));
        }
    }
}
