/*
 * Holds two static helpers. Coalesce returns the first argument that is not null, empty or
 * whitespace, in its original untrimmed form. AddOrReplace removes an existing key from a
 * NameValueCollection before adding the new value. This is needed because Add on an existing key
 * appends another value instead of replacing the old one.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using EPiServer.UI.Admin.SiteMgmt;
using EPiServer.UI;
using EPiServer.Data.Dynamic;
using System.Web.UI.WebControls;
using System.Web.UI;
using EPiServer.DataAbstraction;
using Velririx.EPiSiteMap.Data;
using EPiServer.Framework.Initialization;
using System.Collections.Generic;
namespace Velririx.EPiSiteMap
{
    public static class Helpers
    {
        /// <summary>
        /// Return the first nonempty string in a list of multiple Strings or String.Empty otherwise.
        /// </summary>
        /// <param name="strings"></param>
        /// <returns></returns>
        public static string Coalesce(params string[] strings)
        {
            foreach (var s in strings)
            {
                // The trimmed test rejects whitespace-only strings, while the untrimmed original
                // is what gets returned. For example, Coalesce(null, "  ", "a ") gives "a ".
                if (!String.IsNullOrEmpty(s) && !String.IsNullOrEmpty(s.Trim()))
                    return s;
            }
            // Returned when every argument is null or blank, or none are given, so callers never
            // get null back.
            return String.Empty;
        }


        /// <summary>
        /// Adds an additional method to the NameValueCollection that allows you to set key/property pairs. 
        /// If the key exists in the collection, it will delete the old key and add the 
        /// new one, ensuring that you never have more than one key.
        /// </summary>
        /// 
        /// <param name="collection">The collection we're doing the adding or replacing on.</param>
        /// <param name="key">The key we will be removing if key already exists, and the one we'll be adding / replacing.</param>
        /// <param name="value">The Value of Key/Value pair we will be adding to the collection.</param>
        public static void AddOrReplace(this NameValueCollection collection, string key, string value)
        {
            //If the existing key is not null, remove it. We will then replace it with the new one below.
            if (collection[key] != null)
                collection.Remove(key);

            //Add the Key and Value to the collection.
            collection.Add(key, value);
        }
    }
}
