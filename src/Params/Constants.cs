namespace Welredex.Data.Params
{
}
