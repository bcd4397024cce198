// Stand-in for the CardsView library (PanCardView; not served by NuGet here): index arithmetic for
// moving between cards, with or without wrapping around.
namespace PanCardView.Helpers
{
    public static class CardIndexHelper
    {
        public static bool IsValid(int index, int count) => index >= 0 && index < count;

        public static int Clamp(int index, int count) => count <= 0 ? -1 : index < 0 ? 0 : index >= count ? count - 1 : index;

        // The index reached from index by step cards; -1 when there is none.
        public static int Step(int index, int step, int count, bool cyclical)
        {
            if (count <= 0)
                return -1;
            var next = index + step;
            if (cyclical)
                return ((next % count) + count) % count;
            return IsValid(next, count) ? next : -1;
        }
    }
}
