using System;
using System.IO;

namespace Melsarex.MultiMark.Helpers
{
    public class ApplicationInfo
    {
        public static string ApplicationName
        {
            get { return "multimark"; }
        }

        public static string ScreenShotsFolder
        {
            get
            {
                var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                var d = myPictures + @"\MultiMark";
                if (!Directory.Exists(d))
                    Directory.CreateDirectory(d);

                return d;
            }
        }


        public static string Shadow => "XXXX-XXXX-XXXX-XXXX";
    }
}
