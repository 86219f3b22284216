namespace SystemBrowser.MVVM
{
    /// <summary>
    /// Marks the view models that the views are chosen for by type.
    /// </summary>
    interface IViewModel
    {
    }

    /// <summary>
    /// View model that shows a header text.
    /// </summary>
    interface IHeaderViewModel : IViewModel
    {
        string Header { get; }
    }

    /// <summary>
    /// Two-way selection state for list items.
    /// </summary>
    interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
