/// <summary>
/// Pairs a label with a count; both are set only by the constructor and exposed through getter-only
/// properties.
/// </summary>
internal class LabeledCount {
    private string label;
    private int count;

    public LabeledCount(string label, int count) {
        this.label = label;
        this.count = count;
    }

    public string Label {
        get => label;
    }

    public int Count {
        get => count;
    }
}
