// Stand-in for DevExpress Blazor: the enums that the pages use, with the members they use.

namespace DevExpress.Blazor;

public enum BootstrapVersion { v5 }

public enum SizeMode { Medium }

/// <summary>How typed text filters a combo box's list; a combo box without one does not filter.</summary>
public enum DataGridFilteringMode { Contains }

/// <summary>When the clear button shows: Never, or Auto (while a value is chosen).</summary>
public enum DataEditorClearButtonDisplayMode { Never, Auto }

public enum EditorButtonPosition { Left }

public enum ButtonRenderStyle { Secondary }

public enum TabsPosition { Top }

public enum WaitIndicatorAnimationType { Spin, Dots }

public enum Orientation { Horizontal, Vertical }

public enum RelativePosition { Inside, Outside }

public enum HorizontalAlignment { Right }

public enum VerticalEdge { Top }

public enum PieChartLabelOverlap { None }
