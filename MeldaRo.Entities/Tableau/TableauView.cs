/*
 * Plain holder pairing a view's name and id with its data text. It has no XML or table mapping
 * attributes.
 */
namespace MeldaRo.Entities.Tableau;
public class TableauView
{
    public string viewName { get; set; }
    public string viewId { get; set; }
    public string Data { get; set; }
}
