/*
 * Lets a stored model report its primary key as a string.
 */
namespace SolriDex.Models.Storage.Base
{
    public interface IGetPrimaryKey
    {
        string GetPrimaryKey();
    }
}
