/*
 * Holds one winner's reward: an item prefab hash and the quantity added to the inventory.
 */
namespace CrimsonGauntlet.Structs;

public struct EventReward
{
    public int ItemHash { readonly get; set; }
    public int ItemQuantity { readonly get; set; }

    public EventReward(int itemHash, int itemQuantity)
    {
        ItemHash = itemHash;
        ItemQuantity = itemQuantity;
    }

    public EventReward()
    {
        ItemHash = 0;
        ItemQuantity = 0;
    }
}
