/*
 * Legal documents: privacy, EULA and notices, download by title, and the documents still to view.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Result;

namespace PRILALIO.SDK.Contracts.Service.Legal
{
    public interface ILegalService
    {
        /// <summary>
        /// A Document supplies the Title and Type that the string overload takes separately.
        /// </summary>
        Task<Contracts.Result> MarkAsViewed(Document document);

        Task<Contracts.Result> MarkAsViewed(string title, string type);

        Task<ListUnviewedResult> ListUnviewed();

        Task<GetDocumentResult> GetPrivacy(Language? lang = null);

        Task<GetDocumentResult> GetEula(Language? lang = null);

        /// <summary>
        /// Notices come back as a list, while GetPrivacy and GetEula return one document; lang
        /// defaults to null in each.
        /// </summary>
        Task<GetAllDocumentResult> GetNotices(Language? lang = null);

        /// <summary>
        /// Identifies the document by title and type, as MarkAsViewed does.
        /// </summary>
        Task<GetDocumentResult> DownloadDocument(string title, string type, Language? lang = null);
    }
}
