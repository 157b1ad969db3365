// Stand-in for the PlayFab SDK: namespaces that src imports but takes no type from.
namespace PlayFab.Internal { }
namespace PlayFab.Json { }
namespace PlayFab.SharedModels { }
