/*
 * Wraps a workspace list in the DTO_Api response type, serialized through a custom JSON converter.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using ValtaTo.DataTransferObjects;
namespace ValtaTo.DataLayer
{
    [JsonConverter(typeof(DTOFoundationsStringJsonConverter))]
    public class DTO_MyWorkspace : DTO_Api
    {
        public List<DTO_Workspace> Workspaces { get; set; }
    }
}
