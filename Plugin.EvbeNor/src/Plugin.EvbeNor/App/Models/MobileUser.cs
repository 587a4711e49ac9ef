/*
 * Copies a user's id, name, card and open-session flag; MobileOrder builds one for the order's
 * waiter, and only when a waiter is set.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Security;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileUser
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsSessionOpen { get; set; }

        public string Card { get; set; }

        public MobileUser(IUser waiter)
        {
            Name = waiter.Name;
            IsSessionOpen = waiter.IsSessionOpen;
            Card = waiter.Card;
            Id = waiter.Id;
        }
    }
}
