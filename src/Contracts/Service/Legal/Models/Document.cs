/*
 * A legal document: title, type, text, language and address as the server gives them.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Contracts.Service.Legal.Models
{
				[Preserve]
				public class Document
				{
					public string Title { get; set; }
					public string Type { get; set; }
					/// <summary>
					/// Stays null unless the server response supplies a value.
					/// </summary>
					public string Text { get; set; } = null;
					public Language? Language { get; set; }
					public string URL { get; set; } = null;
				}
}
