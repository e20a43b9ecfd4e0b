/*
 * Exposes one static, settable callback that takes a string and is shared by every caller.
 */
namespace HoudiniLite
{
    public class NodeCanvasSaveHelper
    {
        public static System.Action<string> OnSaveCanvas;
    }
}
