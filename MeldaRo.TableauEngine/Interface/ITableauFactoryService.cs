/*
 * Declares the Tableau calls the engines make: reading workbooks and views, view data and images,
 * auth setup, group members and user emails. Overloads that take a tableau_config are given a
 * server row; the others leave the choice of server to the implementation.
 */
using MeldaRo.Entities.DbModels;
using MeldaRo.Entities.Tableau;

namespace MeldaRo.TableauEngine.Interface
{
    /// <summary>
    /// Reads workbooks, views, their data and images, users and groups from Tableau's REST API.
    /// </summary>
    public interface ITableauFactoryService
    {
        public Task<WorkbookTsResponse?> WorkbookViews(tableau_config config, string workbookId, string siteId, string accessToken);
        /// <summary>
        /// May return null; PreviewData treats null as workbook not found.
        /// </summary>
        public Task<WorkbookTsResponse?> WorkbookViews(string workbookId, string siteId, string accessToken);
        public Task<IEnumerable<string>> GetViewsInParallelInWithBatches(List<View> views, string siteId, string accessToken, bool isDesigner);
        /// <summary>
        /// PreviewData reads each TableauView's CSV Data and viewName to build its data sets.
        /// </summary>
        public Task<IEnumerable<TableauView>> GetViewsInParallelInWithBatchesV2(List<View> views, string siteId, string accessToken, bool isDesigner);
        public Task<IEnumerable<TableauView>> GetViewsInParallelInWithBatchesV2(tableau_config config, List<View> views, string siteId, string accessToken, bool isDesigner);
        public Dictionary<string, string> FetchDataFrameInParallelWithIds(Dictionary<string, string> jobData, bool isDesigner);
        /// <summary>
        /// Keys are ReportConstants names such as VIEWURL (comma-joined content URLs), SITEID and
        /// USERTOKEN; PreviewData reads the result as base64 images keyed by view id.
        /// </summary>
        public Dictionary<string, string> GetImagesWithIds(Dictionary<string, string> requestKeys);
        public Dictionary<string, string> SetTableauAuth(Dictionary<string, string> jobData);
        public IEnumerable<string> GetUsersInGroup(Dictionary<string, string> jobData, string group);
        public Dictionary<string, string> GetUserEmailAddress(Dictionary<string, string> jobData, Dictionary<string, string> usersWithEmail);
    }
}
