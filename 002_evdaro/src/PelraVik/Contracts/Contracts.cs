// Namespaces that CameraLiveControl names in its usings; no type of them is used.
namespace PelraVik.Contracts.Storage
{
}
