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
        [DllImport(Lib)] static extern IntPtr MediaInfoA_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string option, [MarshalAs(UnmanagedType.LPStr)] string value);

        readonly IntPtr handle;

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
            string path = System.IO.Path.DirectorySeparatorChar == '/' ? fileName.Replace('\\', '/') : fileName;
            return (int)MediaInfoA_Open(handle, path);
        }

        public void Close() { if (handle != IntPtr.Zero) MediaInfoA_Close(handle); }

        public string Get(StreamKind streamKind, int streamNumber, int parameter, InfoKind kindOfInfo)
        {
            if (handle == IntPtr.Zero) return "";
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
