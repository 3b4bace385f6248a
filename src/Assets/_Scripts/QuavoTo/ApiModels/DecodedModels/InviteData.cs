/*
 * Serializable holder for invite content: a title, body text, action label, deep link and a
 * string-to-string referrer map, with no parsing of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 1591
namespace QuavoTo {
    [Serializable]
    public class InviteData {
        public string Title { get; set; }
        public string Text { get; set; }
        public string ActionText { get; set; }
        public string DeepLink { get; set; }
        public IDictionary<string, string> Referrer { get; set; }
    }
}
#pragma warning restore 1591
