/*
 * Response carrying only the inherited success flag and errors list.
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class SetBonusLimitResponse : ResponseBase
    {
    }
}
