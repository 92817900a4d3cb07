/*
 * Makes each implementer expose an instance name string that can be read and written.
 */
namespace Quavoria.Project
{
    public interface ISerializableObject
    {
        string InstanceName
        {
            get;
            set;
        }

    }
}
