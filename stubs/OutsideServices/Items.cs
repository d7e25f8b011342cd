using Newtonsoft.Json.Linq;

namespace OutsideServices
{
    /// <summary>Stand-in: the item catalogue's stage changes (items_stagechange, no payload): the items
    /// whose stage the catalogue changed since it was last asked. The catalogue here holds no items of
    /// its own, so it answers none and the caller moves no item.</summary>
    public static class Items
    {
        public static JToken StageChange(JObject payload)
        {
            return new JArray();
        }
    }
}
