namespace Microsoft.LuaTools.ToolWindows {
    /// <summary>
    /// Raised by HighlightTextBlock for each match before it is styled.
    /// </summary>
    public delegate void HighlightProcessEventHandler(object sender, HighlightProcessEventArgs e);
}
