/*
 * Reduces a table to its id and number, both read directly from the table passed in, which must
 * not be null.
 */
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization.Sections;
using System;

namespace Plugin.EvbeNor.App.Models
{
    public class MobileTable
    {
        public Guid Id { get; set; }

        public int Number { get; set; }

        public MobileTable(ITable table)
        {
            Id = table.Id;
            Number = table.Number;
        }
    }
}
