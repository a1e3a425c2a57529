/*
 * Entity with a settable Id; Insert requires it, with Id typed as the key.
 */
namespace VelraTro.Model
{
    public interface IDataEntity<TKey>
    {
        TKey Id { get; set; }
    }
}
