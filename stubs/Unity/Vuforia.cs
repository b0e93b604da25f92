// Stand-in for Vuforia's camera: the frame it sees is a binary PPM file (P6, max 255) that the
// console's `camera FILE` holds in front of it, or none.
using System.IO;
using System.Text;

namespace Vuforia
{
    public enum PIXEL_FORMAT
    {
        RGB888
    }

    public class Image
    {
        public byte[] Pixels { get; internal set; }

        public int BufferWidth { get; internal set; }

        public int BufferHeight { get; internal set; }
    }

    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_NORMAL,
            FOCUS_MODE_CONTINUOUSAUTO
        }

        public static CameraDevice Instance { get; } = new CameraDevice();

        internal Image frame;

        /// <summary>
        /// Always reports success and ignores the mode, unlike Vuforia, whose SetFocusMode returns
        /// false when the camera cannot use that mode.
        /// </summary>
        public bool SetFocusMode(FocusMode mode) { return true; }

        public bool SetFrameFormat(PIXEL_FORMAT format, bool enabled) { return true; }

        /// <summary>The frame the camera sees, as RGB bytes, or null when it sees none.</summary>
        public Image GetCameraImage(PIXEL_FORMAT format) { return frame; }

        internal static Image ReadPpm(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            int pos = 0;
            string Token()
            {
                while (pos < bytes.Length && (char.IsWhiteSpace((char)bytes[pos]) || bytes[pos] == '#'))
                    if (bytes[pos] == '#')
                        while (pos < bytes.Length && bytes[pos] != '\n') pos++;
                    else
                        pos++;
                int start = pos;
                while (pos < bytes.Length && !char.IsWhiteSpace((char)bytes[pos])) pos++;
                return Encoding.ASCII.GetString(bytes, start, pos - start);
            }
            if (Token() != "P6")
                throw new InvalidDataException(path + " is not a binary PPM (P6)");
            int width = int.Parse(Token()), height = int.Parse(Token());
            if (Token() != "255")
                throw new InvalidDataException(path + " must have 255 as its maximum value");
            byte[] pixels = new byte[width * height * 3];
            System.Array.Copy(bytes, pos + 1, pixels, 0, pixels.Length);
            return new Image { Pixels = pixels, BufferWidth = width, BufferHeight = height };
        }
    }
}
