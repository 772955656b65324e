/*
 * A named item with an id and a survey id that can be used in extended lists and rendered as XML.
 */
namespace MelveZo
{
    public interface IVirtualObject : IExtendedListItem , IXMLTransformable
    {
        int Id { get; set; }
        string Name { get; set; }
        int SurveyId { get; set; }
    }
}
