/*
 * Declares a Unity component that adds no fields or behaviour.
 */
namespace UndoPro
{

    public class UndoProRecords : UnityEngine.MonoBehaviour
    {

    }

}
