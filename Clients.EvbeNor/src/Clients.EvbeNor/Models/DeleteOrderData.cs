/*
 * Declares an empty model class with no properties.
 */
namespace Clients.EvbeNor.Models
{
    public class DeleteOrderData
    {
    }
}
