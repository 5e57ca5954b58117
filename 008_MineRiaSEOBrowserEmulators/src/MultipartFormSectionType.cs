/*
 * Declares the two section kinds, DirectContent and File, for multipart forms.
 */
using System.IO;

namespace MineRia.SEO.BrowserEmulators
{
    public enum MultipartFormSectionType
    {
        DirectContent,
        File
    }

}
