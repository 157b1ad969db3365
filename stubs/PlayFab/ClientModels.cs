// Stand-in for the PlayFab client SDK (namespace PlayFab.ClientModels): the CloudScript request and result.
using System.Text.Json.Nodes;

namespace PlayFab.ClientModels
{
    public enum CloudScriptRevisionOption
    {
        Live,
        Latest,
        Specific
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public CloudScriptRevisionOption? RevisionSelection;
        public int? SpecificRevision;
    }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        /// <summary>The function's return value as a JSON node: ToString() gives JSON text.</summary>
        public JsonNode FunctionResult;
    }
}
