// Stand-in for the PlayFab client SDK (namespace PlayFab): a login flag and CloudScript calls answered by host-registered functions.
using System;
using System.Collections.Generic;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        static readonly Dictionary<string, Func<ExecuteCloudScriptRequest, object>> cloudScripts = new Dictionary<string, Func<ExecuteCloudScriptRequest, object>>();
        static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Host extra: whether a client session is signed in.</summary>
        public static bool ClientLoggedIn { get; set; }

        /// <summary>Host extra: answers CloudScript calls to <paramref name="functionName"/>; a null handler removes it.</summary>
        public static void RegisterCloudScript(string functionName, Func<ExecuteCloudScriptRequest, object> handler)
        {
            if (handler == null) cloudScripts.Remove(functionName);
            else cloudScripts[functionName] = handler;
        }

        public static bool IsClientLoggedIn()
        {
            return ClientLoggedIn;
        }

        /// <summary>
        /// The callbacks run before this returns, with no login check and RevisionSelection and
        /// SpecificRevision ignored; the PlayFab SDK requires a signed-in client and answers later.
        /// </summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Func<ExecuteCloudScriptRequest, object> handler;
            if (request == null || request.FunctionName == null || !cloudScripts.TryGetValue(request.FunctionName, out handler))
            {
                if (errorCallback != null) errorCallback(new PlayFabError { ErrorMessage = "CloudScript function not found" });
                return;
            }
            object value = handler(request);
            var result = new ExecuteCloudScriptResult
            {
                FunctionName = request.FunctionName,
                FunctionResult = value == null ? null : JsonSerializer.SerializeToNode(value, value.GetType(), jsonOptions)
            };
            if (resultCallback != null) resultCallback(result);
        }
    }

    public class PlayFabError
    {
        public string ErrorMessage;
    }
}
