// Stand-in for the outside library NCommon: only the annotation type that the player contract
// and the entry pass around. No member of it is called.
namespace NCommon
{
    public interface IPlayerAnnotation
    {
    }
}
