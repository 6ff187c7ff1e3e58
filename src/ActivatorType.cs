/*
 * Lists the kinds of activator; Basic is value zero, so it is the default.
 */
using UnityEngine;

namespace SelveRa.EvbeLia
{
    public enum ActivatorType
    {
        Basic,
        Enemy,
        Seven,
    }
}
