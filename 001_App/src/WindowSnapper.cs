/*
 * Lets a WPF window be dragged or resized through its non-client area under this code's control,
 * snapping its visible frame to monitor work areas and to other attached windows. Attach adds an
 * instance per window to a shared static list and hooks the window's message loop once its handle
 * exists. A non-client left press on the drag hit test or a border hit test records the starting
 * rectangle, the frame insets and the cursor offset, then captures the mouse. Each following mouse
 * move rebuilds the rectangle from that starting state, snaps it, clamps it to the size limits and
 * applies it with SetWindowPos. Button release, Esc or loss of capture ends the gesture, and Esc
 * also puts back the starting rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Screen = System.Windows.Forms.Screen;

namespace App
{
    /// <summary>
    /// One instance per attached window holds that window's gesture state; instances are created
    /// only through Attach and stay in attachedWindows until their window closes.
    /// </summary>
    internal sealed class WindowSnapper
    {
        #region fields
        // 已附加窗口列表
        private static readonly List<WindowSnapper> attachedWindows = new List<WindowSnapper>();
        /// <summary>
        /// The window this instance moves; Attach also compares it to reject a second attach of the
        /// same window.
        /// </summary>
        private readonly Window window;
        /// <summary>
        /// When false, GetSnapCandidates offers no monitor work areas to this window.
        /// </summary>
        private readonly bool snapToScreens;
        /// <summary>
        /// When false, other attached windows are not offered as snap targets to this window; they
        /// can still snap to it if their own flag allows.
        /// </summary>
        private readonly bool snapToWindows;
        // 窗口句柄资源
        private HwndSource hwndSource;
        // 窗口句柄
        private IntPtr handle;
        // 是否正在拖动
        private bool isDragging;
        // 是否开始改变大小
        private bool isResizing;
        // 窗口改变模式
        private int resizeMode;
        // 鼠标相对窗口左上角的偏移
        private ScreenPoint dragOffset;
        // 窗口矩形
        private WindowRect initialRect;
        // 边框矩形
        private RectOffset frameInsets;
        // 吸附范围(像素)
        private static int snapThreshold = 20;
        #endregion

        #region constructor
        /// <summary>
        /// Private so that every instance goes through Attach, which adds it to the shared list and
        /// wires its events.
        /// </summary>
        private WindowSnapper(Window window, bool snapToScreens, bool snapToWindows) // 构造函数
        {
            this.window = window;                   // 声明窗口
            this.snapToScreens = snapToScreens;     // 记录吸附显示器参数
            this.snapToWindows = snapToWindows;     // 记录吸附窗口参数
        }
        #endregion
        #region properties
        // 吸附范围属性
        internal static int SnapThreshold { get { return snapThreshold; } }
        #endregion

        #region internal static methods
        /// <summary>
        /// Null and already attached windows are ignored, so repeated calls change nothing. For a
        /// window whose handle already exists, InitializeSource installs the hook at once; for one
        /// not yet created it finds no handle and returns, and the SourceInitialized handler tries
        /// again once the handle exists.
        /// </summary>
        internal static void Attach(Window window, bool snapToScreens = true, bool snapToWindows = true) // 附加到窗口（可吸附到显示器工作区及其他已附加窗口）
        {
            if (window == null)                                         // 声明窗口为空
            {
                return;
            }
            if (attachedWindows.Any(temp => temp.window == window))     // 此窗口已经附加
            {
                return;
            }
            WindowSnapper window_attached = new WindowSnapper(window, snapToScreens, snapToWindows); // 生成已附加窗口信息
            attachedWindows.Add(window_attached);                       // 加入附加到的控件列表以备统一管理
            window.Closed += window_attached.OnClosed;                  // 窗口关闭事件处理
            window.SourceInitialized += window_attached.OnSourceInitialized; // 统一窗口源初始化事件处理系统

            window_attached.InitializeSource();                         // 窗口资源初始化
        }
        #endregion
        #region private methods

        #region events

        // 窗口句柄资源初始化事件
        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // InitializeSource returns early when a hook is already installed, so this call after
            // Attach's direct one does not add WndProc twice.
            InitializeSource(); // 窗口资源初始化
        }

        // 窗口关闭事件
        private void OnClosed(object sender, EventArgs e)
        {
            // Runs first so that a window closed mid-gesture gives up mouse capture before its
            // hook is removed.
            ResetState(); // 重置状态

            if (hwndSource != null)                                     // 不为空
            {                                                           // 窗口关闭，解绑资源

                hwndSource.RemoveHook(WndProc);                         // 移除消息事件
            }

            // Leaving the shared list stops other attached windows from offering this closed
            // window as a snap target.
            attachedWindows.Remove(this);                               // 移除附加窗口列表实例
            window.Closed -= OnClosed;                                  // 解绑事件处理
            window.SourceInitialized -= OnSourceInitialized;            // 解绑事件处理
        }

        #endregion events

        #region window resource
        private void InitializeSource() // 窗口资源初始化
        {
            // hwndSource acts as the hook-installed marker: it stays null when the handle is
            // missing or FromHwnd returns null, so a later call tries again.
            if (hwndSource != null)                                     // 已获取句柄资源
            {
                return;
            }

            handle = new WindowInteropHelper(window).Handle;            // 获取窗口交互句柄
            // A zero handle means the native window does not exist yet; handle stays zero, which
            // also keeps IsSnappable false for this window.
            if (IntPtr.Zero == handle)                                  // 检查句柄可用性
            {                                                           // 无效：

                return;
            }

            hwndSource = HwndSource.FromHwnd(handle);                   // 获取源句柄
            if (hwndSource == null)                                     // 源句柄获取失败
            {                                                           // 返回：

                return;
            }

            hwndSource.AddHook(WndProc);                                // 绑定窗口句柄消息回调
        }
        #endregion

        #region hook callback

        // 监视消息回调
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // While maximized or minimized the hook passes every message through unhandled, a
            // non-client press included, so default handling applies.
            if (WindowState.Maximized == window.WindowState ||
                WindowState.Minimized == window.WindowState)            // 窗口已最大化或最小化
            {                                                           // 无需改变位置时，不处理：

                return IntPtr.Zero;
            }

            if (isDragging || isResizing)                               // 正在拖动或调整大小
            {
                // With capture held, mouse moves arrive here wherever the cursor is; each one
                // recomputes the rectangle from initialRect rather than from the previous move, so
                // rounding and snaps do not build up.
                if (512 == msg)                                         // 鼠标移动
                {                                                       // 处理：

                    OnMouseMove();                                      // 鼠标移动处理
                    handled = true;                                     // 设置已处理
                    return IntPtr.Zero;                                 // 返回
                }
                if (514 == msg)                                         // 鼠标左键弹起
                {                                                       // 处理：

                    ResetState();                                       // 鼠标松开处理
                    handled = true;                                     // 设置已处理
                    return IntPtr.Zero;                                 // 返回
                }
                // ApplyRect must run before ResetState, which zeroes initialRect.
                if (256 == msg && 27 == wParam.ToInt32())               // Esc 键
                {                                                       // 处理:

                    ApplyRect(initialRect);                             // 恢复初始位置和大小
                    ResetState();                                       // 重置状态
                    handled = true;                                     // 已处理
                    return IntPtr.Zero;                                 // 返回
                }
                if (533 == msg && lParam != handle)                     // 鼠标独占被夺走
                {
                    // Capture taken by another window ends the gesture; it is already gone, so
                    // the flags are cleared first and ResetState releases nothing.
                    isDragging = isResizing = false;
                    ResetState();
                }
            }
            // A press that BeginMouseAction accepts is marked handled and answered with 1, so WPF
            // skips default processing and the system's own move or size loop does not start; a
            // press it rejects falls through to default handling.
            if (161 == msg)                                             // 检查消息为在非客户区按下鼠标左键
            {
                if (BeginMouseAction(wParam.ToInt32()))                 // 记录点击状态
                {
                    handled = true;                                     // 标记已处理
                    return new IntPtr(1);                               // 拦截包并返回已处理标记
                }
            }

            return IntPtr.Zero;                                         // 返回
        }
        #endregion hook callback

        #region internal instance methods

        // 开始拖动或调整大小
        private bool BeginMouseAction(int hitTest)
        {
            // direction is 0 for the drag hit test 2 and for every hit test GetResizeMode does not
            // list, so only 2 and the eight border hit tests go on.
            int direction = GetResizeMode(hitTest);

            if (2 != hitTest)
            {
                if (direction == 0)
                {
                    return false;
                }
            }

            // If the cursor position cannot be read, the press is left to default handling and no
            // state changes.
            if (GetCursorPos(out ScreenPoint cursor) == false)
            {
                return false;
            }

            window.Activate();     // 激活窗口

            // Both values stay fixed for the whole gesture: every move starts again from
            // initialRect, and GetOuterRect uses frameInsets to compare visible frames rather than
            // outer window rectangles.
            initialRect = GetWindowBounds(handle);      // 获取窗口矩形
            frameInsets = GetFrameInsets(handle);       // 获取边框矩形

            if (2 != hitTest)                                           // 非拖动
            {                                                           // 改变模式：

                isResizing = true;                                      // 设置大小调整模式
                resizeMode = direction;                                 // 记录调整模式
            }
            else
            {                                                           // 拖动模式：

                isDragging = true;                                      // 开始拖动
            }

            // Cursor offset from the window's top-left corner, kept for the whole gesture.
            // Example: left 100, cursor X 130 gives offset 30; a later cursor X of 200 places
            // the left edge at 170.
            dragOffset = new ScreenPoint() { X = cursor.X - initialRect.Left, Y = cursor.Y - initialRect.Top };

            // Capture sends the following mouse messages to this window's hook until ResetState
            // releases it.
            SetCapture(handle);                                         // 独占鼠标

            return true;                                                // 返回
        }

        // 处理鼠标移动
        private void OnMouseMove()
        {
            // A failed cursor read skips this move, and the window keeps its last applied
            // rectangle.
            if (GetCursorPos(out ScreenPoint cursor) == false)
            {
                return;
            }

            if (isDragging)
            {                                                           // 拖动中：

                MoveWindow(cursor);                                     // 移动
            }
            else if (isResizing)
            {                                                           // 调整大小中：

                ResizeWindow(cursor);                                   // 大小改变
            }
        }

        // 移动窗口
        private void MoveWindow(ScreenPoint cursor)
        {
            WindowRect rect = initialRect;                              // 以窗口矩形为参考

            // Example: initialRect Left 100, dragOffset X 30 and cursor X 250 give an offset of
            // 250 - 30 - 100 = 120, so Left becomes 220; width and height do not change.
            rect.Offset(cursor.X - dragOffset.X - rect.Left, cursor.Y - dragOffset.Y - rect.Top); // 应用位置变换

            // Snapping runs after the raw move, so it shifts the rectangle by at most
            // SnapThreshold pixels on each axis.
            SnapMove(ref rect);                                         // 磁吸窗口

            ApplyRect(rect);                                            // 应用到窗口
        }

        // 窗口大小改变
        private void ResizeWindow(ScreenPoint cursor)
        {
            WindowRect rect = initialRect;                              // 以窗口矩形为参考
            // Each edge moves as far as the cursor has moved since the press, so an edge grabbed
            // a few pixels off does not jump to the cursor.
            int dx = cursor.X - dragOffset.X - initialRect.Left;
            int dy = cursor.Y - dragOffset.Y - initialRect.Top;

            // Example: resizeMode 5 (left and top) with dx 15 and dy -10 moves Left 15 to the
            // right and Top 10 up, so the window gets narrower and taller while Right and Bottom
            // stay put.
            if (HasResizeFlag(1))
            {
                rect.Left += dx;                                        // 调整左边
            }
            if (HasResizeFlag(2))
            {
                rect.Right += dx;                                       // 调整右边
            }

            if (HasResizeFlag(4))
            {
                rect.Top += dy;                                         // 调整上边
            }

            if (HasResizeFlag(8))
            {
                rect.Bottom += dy;                                      // 调整下边
            }

            // Clamping before snapping measures snap distances from an edge already inside the
            // size limits; the second pass pulls the edge back if a snap pushed the size past
            // MinWidth/MaxWidth or MinHeight/MaxHeight.
            ApplySizeConstraints(ref rect);                             // 约束尺寸调整
            SnapResize(ref rect);                                       // 吸附窗口
            ApplySizeConstraints(ref rect);                             // 约束尺寸调整
            ApplyRect(rect);                                            // 应用到窗口
        }

        // 移动时吸附窗口
        private void SnapMove(ref WindowRect rect)
        {
            // Distances are measured on the visible frame, but the result is a plain translation,
            // so it applies unchanged to the full rectangle.
            WindowRect outer = GetOuterRect(rect);                      // 获取外矩形边框
            // threshold + 1 is a marker that no real candidate can produce, because UpdateNearest
            // ignores distances above the threshold.
            int offsetX = SnapThreshold + 1;                            // 初始化最短距离为最大吸附范围加1
            int offsetY = SnapThreshold + 1;                            // 初始化最短距离为最大吸附范围加1

            foreach (SnapCandidate candidate in GetSnapCandidates())    // 枚举所有的窗口边框
            {
                // A candidate counts for horizontal snapping only if its vertical span comes
                // within the threshold of this window's; edges of a window far above or below are
                // ignored.
                if (RangesOverlap(outer.Top, outer.Bottom, candidate.Rect.Top, candidate.Rect.Bottom)) // 垂直方向有重叠
                {
                    // Another window offers its opposite sides, to sit beside it, as well as its
                    // matching sides, to line up with it. A work area offers only matching sides,
                    // so the window snaps inside a monitor but not outside it. Example with
                    // threshold 20: candidate Right 300 and outer Left 310 give -10, which moves
                    // the window 10 pixels left to touch it.
                    if (candidate.IsScreen == false)                    // 其他窗口：贴靠到对方外侧
                    {
                        UpdateNearest(candidate.Rect.Right - outer.Left, ref offsetX);
                        UpdateNearest(candidate.Rect.Left - outer.Right, ref offsetX);
                    }
                    UpdateNearest(candidate.Rect.Left - outer.Left, ref offsetX);   // 左边对齐
                    UpdateNearest(candidate.Rect.Right - outer.Right, ref offsetX); // 右边对齐
                }

                if (RangesOverlap(outer.Left, outer.Right, candidate.Rect.Left, candidate.Rect.Right)) // 水平方向有重叠
                {
                    if (candidate.IsScreen == false)                    // 其他窗口：贴靠到对方外侧
                    {
                        UpdateNearest(candidate.Rect.Bottom - outer.Top, ref offsetY);
                        UpdateNearest(candidate.Rect.Top - outer.Bottom, ref offsetY);
                    }
                    UpdateNearest(candidate.Rect.Top - outer.Top, ref offsetY);       // 上边对齐
                    UpdateNearest(candidate.Rect.Bottom - outer.Bottom, ref offsetY); // 下边对齐
                }
            }

            // No candidate was close enough on this axis, so that axis stays where the cursor put
            // it.
            if (SnapThreshold + 1 == offsetX)                           // 没有可吸附的目标
            {
                offsetX = 0;
            }
            if (SnapThreshold + 1 == offsetY)                           // 没有可吸附的目标
            {
                offsetY = 0;
            }

            rect.Offset(offsetX, offsetY);                              // 应用吸附偏移
        }

        // 调整大小时吸附窗口
        private void SnapResize(ref WindowRect rect)
        {
            // Only axes with a moving edge are snapped, so dragging the left border never moves
            // the top or bottom edge.
            WindowRect outer = GetOuterRect(rect);                      // 获取外矩形边框

            if (HasResizeFlag(1) ||                                     // 调整左边
                HasResizeFlag(2))                                       // 调整右边
            {
                SnapHorizontal(ref rect, outer);                        // 吸附x方向
            }

            if (HasResizeFlag(4) ||                                     // 调整上边
                HasResizeFlag(8))                                       // 调整下边
            {
                SnapVertical(ref rect, outer);                          // 吸附y方向
            }
        }

        // 吸附到四周窗口X
        private void SnapHorizontal(ref WindowRect rect, WindowRect outer)
        {
            // Both flag branches share one nearest distance; GetResizeMode never sets flags 1 and
            // 2 together, so only one branch adds candidates.
            int distance = SnapThreshold + 1;                           // 初始化最短距离为最大吸附范围加1

            foreach (var temp in GetSnapCandidates())                   // 枚举所有的窗口边框
            {
                if (RangesOverlap(outer.Top, outer.Bottom, temp.Rect.Top, temp.Rect.Bottom)) // 垂直方向有重叠
                {
                    if (HasResizeFlag(1))                               // 是否调整左边
                    {
                        if (temp.IsScreen == false)                     // 其他窗口
                        {
                            UpdateNearest(temp.Rect.Right - outer.Left, ref distance); // 贴靠到对方右边
                        }
                        UpdateNearest(temp.Rect.Left - outer.Left, ref distance);      // 与对方左边对齐
                    }

                    if (HasResizeFlag(2))                               // 是否调整右边
                    {
                        if (temp.IsScreen == false)                     // 其他窗口
                        {
                            UpdateNearest(temp.Rect.Left - outer.Right, ref distance); // 贴靠到对方左边
                        }
                        UpdateNearest(temp.Rect.Right - outer.Right, ref distance);    // 与对方右边对齐
                    }
                }
            }
            if (SnapThreshold + 1 == distance)                          // 最终距离值没有发生修改
            {
                return;
            }

            // The distance moves only the dragged edge, so snapping changes the width instead of
            // moving the window. Example: outer Right 795 and work area Right 800 give 5, and
            // Right grows by 5.
            if (HasResizeFlag(1))                                       // 是否调整左边
            {
                rect.Left += distance;                                  // 修正宽度左边
            }
            else                                                        // 调整右边
            {
                rect.Right += distance;                                 // 修正宽度右边
            }
        }

        // 吸附到四周窗口Y
        private void SnapVertical(ref WindowRect rect, WindowRect outer)
        {
            // Same scheme as SnapHorizontal on the other axis: flags 4 and 8 never occur together,
            // and the nearest distance moves only the top or the bottom edge.
            int distance = SnapThreshold + 1;                           // 初始化最短距离为最大吸附范围加1

            foreach (var temp in GetSnapCandidates())                   // 枚举所有的窗口边框
            {
                if (RangesOverlap(outer.Left, outer.Right, temp.Rect.Left, temp.Rect.Right)) // 水平方向有重叠
                {
                    if (HasResizeFlag(4))                               // 是否调整上边
                    {
                        if (temp.IsScreen == false)                     // 其他窗口
                        {
                            UpdateNearest(temp.Rect.Bottom - outer.Top, ref distance); // 贴靠到对方下边
                        }
                        UpdateNearest(temp.Rect.Top - outer.Top, ref distance);        // 与对方上边对齐
                    }

                    if (HasResizeFlag(8))                               // 是否调整下边
                    {
                        if (temp.IsScreen == false)                     // 其他窗口
                        {
                            UpdateNearest(temp.Rect.Top - outer.Bottom, ref distance); // 贴靠到对方上边
                        }
                        UpdateNearest(temp.Rect.Bottom - outer.Bottom, ref distance);  // 与对方下边对齐
                    }
                }
            }

            if (SnapThreshold + 1 == distance)                          // 最终距离值没有发生修改
            {
                return;
            }

            if (HasResizeFlag(4))                                       // 是否调整上边
            {
                rect.Top += distance;                                   // 修正高度
            }
            else                                                        // 调整下边
            {
                rect.Bottom += distance;                                // 修正高度
            }
        }

        // 获取四周窗口边框列表 
        private IEnumerable<SnapCandidate> GetSnapCandidates()
        {
            // Candidates are produced lazily, so the rectangles of other windows and monitors are
            // read when a snap method enumerates them, once per mouse move.
            if (snapToWindows)                                          // 要求吸附到其他窗口
            {
                // ToArray enumerates a snapshot, so a change to the shared list while this
                // iterator is suspended between yields does not affect the loop.
                foreach (WindowSnapper temp in attachedWindows.ToArray()) // 枚举附加窗口列表
                {
                    if (temp == this)                                   // 是当前窗口
                    {                                                   // 不处理 : 

                        continue;                                       // 继续
                    }
                    if (temp.IsSnappable() == false)                    // 窗口不可见或已最小化
                    {                                                   // 不处理 : 

                        continue;                                       // 继续
                    }

                    // Other windows are compared by their visible frame, using insets read right
                    // now, just as GetOuterRect deflates this window's own rectangle.
                    yield return new SnapCandidate(GetFrameRect(temp.handle), false); // 返回窗口边框
                }
            }

            if (snapToScreens == false)                                 // 未要求显示器边界
            {
                yield break;                                            // 返回
            }

            // WorkingArea leaves out reserved areas such as the taskbar, so the window snaps to
            // the usable part of each monitor.
            foreach (Screen screen in Screen.AllScreens)                // 枚举所有显示器工作区边界
            {
                yield return new SnapCandidate(WindowRect.FromRectangle(screen.WorkingArea), true); // 返回
            }
        }

        // 可用性校验
        private bool IsSnappable()
        {
            // A window with no handle yet, a hidden one or a minimized one is never a snap target;
            // a maximized one is.
            return IntPtr.Zero != handle && window.IsVisible && WindowState.Minimized != window.WindowState; // 检查窗口句柄可用，程序可见，并且未最小化
        }

        // 尺寸约束
        private void ApplySizeConstraints(ref WindowRect rect)
        {
            // The Min/Max limits are in device-independent units while rect is in device pixels,
            // so each limit is scaled first; an unset limit becomes 0.
            int minWidth = ToDeviceX(window.MinWidth);                  // 获取最小宽度
            int minHeight = ToDeviceY(window.MinHeight);                // 获取最小高度
            int maxWidth = ToDeviceX(window.MaxWidth);                  // 获取最大宽度
            int maxHeight = ToDeviceY(window.MaxHeight);                // 获取最大高度

            // 约束宽度大小
            if (rect.Width < minWidth)                                  // 调整后不符合要求
            {
                // The edge opposite the dragged one stays fixed: dragging the left border moves
                // Left, anything else moves Right. Example: Right 500, minWidth 200 and width 150
                // while dragging the left border put Left at 300.
                if (HasResizeFlag(1))                                   // 检查用户调整位置，如果是调整左边
                {
                    rect.Left = rect.Right - minWidth;                  // 调整左边坐标
                }
                else                                                    // 非调整左边
                {
                    rect.Right = rect.Left + minWidth;                  // 调整右边坐标
                }
            }
            if (rect.Height < minHeight)                                // 调整后不符合要求
            {
                if (HasResizeFlag(4))                                   // 检查用户调整位置，如果是调整上边
                {
                    rect.Top = rect.Bottom - minHeight;                 // 调整上边坐标
                }
                else                                                    // 非调整上边
                {
                    rect.Bottom = rect.Top + minHeight;                 // 调整下边坐标
                }
            }
            // maxWidth 0 means no limit, which is what ToDeviceX returns for WPF's default
            // infinite MaxWidth.
            if (maxWidth > 0 &&                                         // 最大宽度有设置
                rect.Width > maxWidth)                                  // 调整后不符合要求
            {
                if (HasResizeFlag(1))                                   // 检查用户调整位置，如果是调整左边
                {
                    rect.Left = rect.Right - maxWidth;                  // 调整左边坐标
                }
                else                                                    // 非调整左边
                {
                    rect.Right = rect.Left + maxWidth;                  // 调整右边坐标
                }
            }
            if (maxHeight > 0 &&                                        // 最大高度有设置
                rect.Height > maxHeight)                                // 调整后不符合要求
            {
                if (HasResizeFlag(4))                                   // 检查用户调整位置，如果是调整上边
                {
                    rect.Top = rect.Bottom - maxHeight;                 // 调整上边坐标
                }
                else                                                    // 非调整上边
                {
                    rect.Bottom = rect.Top + maxHeight;                 // 调整下边坐标
                }
            }
        }

        // 将水平方向尺寸由 DIP 转换为设备像素
        private int ToDeviceX(double value)
        {
            // Infinity, NaN and non-positive values all map to 0, which ApplySizeConstraints reads
            // as no maximum, and as a minimum that any non-negative size already meets.
            if (double.IsInfinity(value) ||                             // 是无穷大
                double.IsNaN(value) ||                                  // 是 NaN
                value <= 0)                                             // 无设置
            {
                return 0;                                               // 返回
            }

            // Rounded up so the pixel limit never falls below the DIP limit, and never below 1.
            // Example: MinWidth 201 with M11 1.5 gives 301.5, which becomes 302.
            return Math.Max(1, (int)Math.Ceiling(value * GetTransformToDevice().M11)); // 返回
        }

        // 将垂直方向尺寸由 DIP 转换为设备像素
        private int ToDeviceY(double value)
        {
            if (double.IsInfinity(value) ||                             // 是无穷大
                double.IsNaN(value) ||                                  // 是 NaN
                value <= 0)                                             // 无设置
            {
                return 0;                                               // 返回
            }

            return Math.Max(1, (int)Math.Ceiling(value * GetTransformToDevice().M22)); // 返回
        }

        // 获取窗口渲染矩阵（用于转换DIP）
        private Matrix GetTransformToDevice()
        {
            // Before the hook is installed, or without a composition target, no scaling is known,
            // and identity leaves values unchanged.
            Matrix? matrix = hwndSource?.CompositionTarget?.TransformToDevice; // 获取窗口渲染矩阵
            return (matrix.HasValue) ? matrix.Value : Matrix.Identity;  // 返回
        }

        // 获取去除边框后的可见矩形
        private WindowRect GetOuterRect(WindowRect rect)
        {
            // Uses the insets captured at the press, so during a gesture this window is measured
            // the same way GetSnapCandidates measures other windows; after ResetState the insets
            // are zero.
            return Deflate(rect, frameInsets);                          // 返回
        }

        // 检查改变模式
        private bool HasResizeFlag(int flag)
        {
            // resizeMode holds the bit mask from GetResizeMode; during a drag it is 0, so every
            // flag test is false.
            return (resizeMode & flag) != 0;                            // 返回
        }

        // 重置参数
        private void ResetState()
        {
            if ((isDragging || isResizing) == true)                     // 已经按下
            {
                ReleaseCapture();                                       // 独占鼠标释放
            }

            isDragging = false;                                         // 设置未拖动
            // Zeroing initialRect, frameInsets and dragOffset means no later message can reuse a
            // finished gesture's geometry.
            frameInsets = default(RectOffset);                          // 重置边框矩形
            isResizing = false;                                         // 设置未改变窗口大小模式
            resizeMode = 0;                                             // 设置为无效模式
            initialRect = default(WindowRect);                          // 重置窗口初始大小
            dragOffset = default(ScreenPoint);                          // 重置鼠标偏移
        }

        #endregion

        #endregion

        #region native methods
        #region const

        // 检查改变模式
        private static int GetResizeMode(int hitTest)
        {
            // Returns a bit mask of the edges a border hit test moves: 1 left, 2 right, 4 top, 8
            // bottom. Corners combine two bits, for example 5 = 1 | 4 for top-left. Any other hit
            // test, the drag one included, gives 0.
            switch (hitTest)                                            // 分析传入鼠标改变窗口大小的动作
            {
                case 10:                    // 左
                    return 1;
                case 11:                    // 右
                    return 2;
                case 12:                    // 上
                    return 4;
                case 15:                    // 下
                    return 8;
                case 13:                    // 左上
                    return 5;
                case 14:                    // 右上
                    return 6;
                case 16:                    // 左下
                    return 9;
                case 17:                    // 右下
                    return 10;
                default:
                    return 0;
            }
        }

        // 检查两个区间在吸附范围内是否重叠
        private static bool RangesOverlap(int start1, int end1, int start2, int end2)
        {
            // Each range is widened by SnapThreshold, so ranges that touch or lie up to that many
            // pixels apart count. Example with threshold 20: spans 0..100 and 110..200 overlap,
            // because 100 >= 90 and 0 <= 220.
            return (end1 >= start2 - SnapThreshold && start1 <= end2 + SnapThreshold); // 范围有重叠则符合交集（已包含上下界）
        }

        // 计算吸附边距
        private static void UpdateNearest(int distance, ref int nearest)
        {
            // Keeps the signed distance with the smallest magnitude that is within the threshold;
            // the sign gives the direction to move. On a tie in magnitude, the first one seen
            // stays.
            int absolute = Math.Abs(distance);                          // 转化为正数

            if (absolute > SnapThreshold)                               // 大于最大限制
            {                                                           // 不处理（跳出）：

                return;                                                 // 返回
            }

            if (absolute < Math.Abs(nearest))                           // 小于当前记录距离
            {
                nearest = distance;                                     // 记录最短距离
            }
        }
        #endregion const

        #region Win32 API
        /// <summary>
        /// WindowRect and ScreenPoint are filled through out parameters of these native calls, so
        /// their fields must keep the declared order to match the native rectangle and point
        /// layouts.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out WindowRect lpRect); // 获取窗口外盒边界

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out ScreenPoint lpPoint);    // 获取鼠标光标

        [DllImport("user32.dll")]
        private static extern IntPtr SetCapture(IntPtr hWnd);        // 鼠标独占

        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();                 // 释放鼠标独占

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(                    // 设置窗口尺寸
            IntPtr hwnd, // handle to window 
      IntPtr hWndInsertAfter, // placement-order handle 
      int x, // horizontal position 
      int y, // vertical position 
      int cx, // width 
      int cy, // height 
      uint flags); // window-positioning flags 

        /// <summary>
        /// Returns an HRESULT; GetExtendedFrameBounds treats 0 as success.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern
          int DwmGetWindowAttribute(                                 // 获取不含阴影的窗口边界
            IntPtr hwnd,
            int dwAttribute,
            out WindowRect pvAttribute,
            int cbAttribute
          );
        #endregion Win32 API
        #region native structs

        #region SnapCandidate
        // 吸附目标
        private readonly struct SnapCandidate
        {
            /// <summary>
            /// Built by GetSnapCandidates; isScreen decides whether the snap methods also try the
            /// target's opposite sides.
            /// </summary>
            private readonly WindowRect rect;                           // 目标矩形
            private readonly bool isScreen;                             // 是否为显示器工作区

            public SnapCandidate(WindowRect rect, bool isScreen)
            {
                this.rect = rect;
                this.isScreen = isScreen;
            }

            public WindowRect Rect
            {
                get { return rect; }
            }

            public bool IsScreen
            {
                get { return isScreen; }
            }
        }
        #endregion SnapCandidate

        #region ScreenPoint
        // 点坐标
        private struct ScreenPoint
        {
            public int X; // x 坐标
            public int Y; // y 坐标
        }
        #endregion ScreenPoint

        #region RectOffset
        // 边框宽度
        private struct RectOffset
        {
            /// <summary>
            /// Positive insets are the gap between a window's outer rectangle and its visible
            /// frame, as measured by GetFrameInsets; all four are zero when the visible frame could
            /// not be read.
            /// </summary>
            public int LeftInset;                                       // 左边宽度
            public int TopInset;                                        // 上边宽度
            public int RightInset;                                      // 右边宽度
            public int BottomInset;                                     // 下边宽度
        }
        #endregion RectOffset

        #region WindowRect
        // 窗口矩形
        private struct WindowRect
        {
            #region fields

            // 左边基于屏幕的x坐标
            public int Left;

            // 上边基于屏幕的y坐标
            public int Top;

            // 右边基于屏幕的x坐标
            public int Right;

            // 下边基于屏幕的y坐标
            public int Bottom;

            #endregion fields

            #region properties

            // 取宽度
            public int Width
            {
                get { return Right - Left; }
            }

            // 取高度
            public int Height
            {
                get { return Bottom - Top; }
            }

            // 是空矩形
            public bool IsEmpty
            {
                // True for zero or negative width or height, which is how a failed GetWindowBounds
                // shows up.
                get { return Right <= Left || Bottom <= Top; }
            }

            #endregion properties

            #region methods

            // 偏移坐标
            public void Offset(int dx, int dy)
            {
                Left += dx;
                Right += dx;
                Top += dy;
                Bottom += dy;
            }

            // 由屏幕矩形生成窗口矩形
            public static WindowRect FromRectangle(Rectangle rectangle)
            {
                WindowRect rect;

                // System.Drawing.Rectangle's Right and Bottom are X + Width and Y + Height, so the
                // result keeps the same width and height.
                rect.Left = rectangle.Left;                             // 左边坐标
                rect.Bottom = rectangle.Bottom;                         // 下边坐标
                rect.Right = rectangle.Right;                           // 右边坐标
                rect.Top = rectangle.Top;                               // 上边坐标

                return rect;
            }

            #endregion methods
        }
        #endregion WindowRect
        #endregion native structs

        #region native method
        // 应用窗口位置和大小
        private static void ApplyRect(IntPtr hwnd, WindowRect rect)
        {
            // rect.Width and rect.Height become the new outer size, so callers pass the full
            // window rectangle, not the deflated visible frame.
            SetWindowPos(hwnd, IntPtr.Zero, rect.Left, rect.Top, rect.Width, rect.Height, 20u); // 不改变Z序且不激活
        }

        // 应用到当前窗口
        private void ApplyRect(WindowRect rect)
        {
            ApplyRect(handle, rect);
        }

        // 获取边界
        private static WindowRect GetFrameRect(IntPtr hwnd)
        {
            // Used for other attached windows, whose insets are read fresh on every call instead
            // of being cached.
            return Deflate(GetWindowBounds(hwnd), GetFrameInsets(hwnd)); // 与窗口矩形结合并返回
        }

        // 取去除边框后的矩形
        private static WindowRect Deflate(WindowRect rect, RectOffset insets)
        {
            WindowRect result;

            result.Left = rect.Left + insets.LeftInset;                 // 左x
            result.Top = rect.Top + insets.TopInset;                    // 上y
            result.Right = rect.Right - insets.RightInset;              // 右x
            result.Bottom = rect.Bottom - insets.BottomInset;           // 下y

            return result;                                              // 返回
        }

        // 获取窗口矩形与可见边界之间的边框宽度
        private static RectOffset GetFrameInsets(IntPtr hwnd)
        {
            WindowRect outer, inner;

            outer = GetWindowBounds(hwnd);                              // 窗口矩形
            inner = GetExtendedFrameBounds(hwnd);                       // 可见边界

            // If either rectangle is empty, zero insets are returned and snapping uses the full
            // window rectangle. Example: outer Left 100 and visible Left 107 give LeftInset 7.
            if (outer.IsEmpty || inner.IsEmpty)                         // 获取失败时
            {                                                           // 返回空处理：

                return new RectOffset();                                // 返回空
            }

            RectOffset insets;

            insets.LeftInset = inner.Left - outer.Left;                 // 左边
            insets.TopInset = inner.Top - outer.Top;                    // 上边
            insets.RightInset = outer.Right - inner.Right;              // 右边
            insets.BottomInset = outer.Bottom - inner.Bottom;           // 下边

            return insets;                                              // 返回边框
        }

        // 获取窗口可见边界
        private static WindowRect GetExtendedFrameBounds(IntPtr hwnd)
        {
            // Any exception from the native call is swallowed; like a failed result, it falls back
            // to the window rectangle, and GetFrameInsets then gets zero insets.
            try
            {
                int result = DwmGetWindowAttribute(                     // 获取可见边界
                    hwnd,                                               // 句柄
                    9,                                                  // 扩展窗口边框属性：DWMWA_EXTENDED_FRAME_BOUNDS
                    out WindowRect bounds,                              // 可见边界
                    Marshal.SizeOf(typeof(WindowRect)));                // 结构大小
                if (result == 0 && bounds.IsEmpty == false)             // 检查属性获取是否成功
                {                                                       // 返回获得的可见边界:

                    return bounds;
                }
            }
            catch
            {

            }
            return GetWindowBounds(hwnd);                               // 失败时返回窗口矩形
        }

        // 获取窗口外边框（窗口矩形）
        private static WindowRect GetWindowBounds(IntPtr hwnd)
        {
            // A failed call returns an all-zero rectangle, which IsEmpty reports as empty.
            if (GetWindowRect(hwnd, out WindowRect rect) == false)      // 获取窗口矩形
            {                                                           // 获取失败处理：

                return new WindowRect();                                // 返回空
            }

            return rect;                                                // 返回操作结果
        }
        #endregion native method

        #endregion native methods
    }
}
