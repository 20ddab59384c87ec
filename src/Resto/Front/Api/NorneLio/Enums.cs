/*
 * Synctype tells item from group; Type labels integration messages by entity and create-or-update
 * action, plus an unexpected error.
 */
namespace Resto.Front.Api.NorneLio
{
    public enum Synctype
    {
        Item, Group
    }

    public enum Type
    {
        CreateEmployee,
        UpdateEmployee,
        UpdateProduct,
        CreateProduct,
        UpdateGroup,
        CreateGroup,
        UnexpectedError,
        CreateQrGroup,
        UpdateQrGroup,
        UpdateQr,
        CreateQr
    }
}
