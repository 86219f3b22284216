/*
 * Checks an XML file by loading it into a new native node map. It throws on a missing file or a
 * load failure and returns silently on success.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;
using System;
using System.IO;

namespace EditBindings
{
    static class XMLValidator
    {
        public static void Validate(string xmlPath)
        {
            if (xmlPath == null)
                throw new ArgumentNullException(nameof(xmlPath));
            if (!System.IO.File.Exists(xmlPath))
                throw new FileNotFoundException(null, xmlPath);

            // Any negative result throws the library's last error.
            if (CVGenApiLib.CreateNodeMap(out IntPtr p) < 0)
                SystemInfo.ThrowLastError(true);
            var _ = new SafeCvbObjectHandle(p);
            if (CVGenApiLib.NMLoadXMLFile(p, xmlPath) < 0)
                SystemInfo.ThrowLastError(true);
        }
    }
}
