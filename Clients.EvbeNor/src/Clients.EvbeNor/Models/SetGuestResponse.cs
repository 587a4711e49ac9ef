/*
 * Response with nothing beyond the inherited success flag and errors.
 */
namespace Clients.EvbeNor.Models
{
    public class SetGuestResponse : ResponseBase
    {
    }
}
