namespace belmevel.Internal
{
    /// <summary>A downloaded page (pre-landing or landing) kept by BelmevelPageBridge: its files and cache time.</summary>
    public interface IBelmevelPage
    {
    }
}
