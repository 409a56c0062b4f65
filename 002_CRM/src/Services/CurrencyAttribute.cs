/*
 * Marker attribute with no members; applying it carries no data.
 */
using System;

namespace CRM.Services
{
    public class CurrencyAttribute : Attribute
    {
    }
}
