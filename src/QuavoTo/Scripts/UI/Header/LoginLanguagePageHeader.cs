/*
 * Header type with no members of its own; it relies entirely on GNUIHeader.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class LoginLanguagePageHeader : GNUIHeader
    {
    }
}
