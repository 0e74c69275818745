namespace PelraVik.Contracts.Storage
{
}
