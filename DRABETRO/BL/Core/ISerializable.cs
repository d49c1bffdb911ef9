
/*
 * Declares one method taking a DRABETRO_XmlWriter and a node name string.
 */
namespace DRABETRO.BL.Core
{
    public interface ISerializable
    {
        void Serialize(DRABETRO_XmlWriter writer, string nodeName);
    }
}
