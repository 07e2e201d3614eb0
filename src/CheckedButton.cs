using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Input;


namespace DraroNia
{
    /// <summary>
    /// 自定义控件CheckedButton类,可选中的图片按钮。
    /// </summary>
    public class CheckedButton : Button
    {
        /// <summary>
        /// 自定义控件CheckedButton的常规按钮图片
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty = DependencyProperty.Register("NormalBrush", typeof(ImageBrush), typeof(CheckedButton));
        /// <summary>
        /// 自定义控件CheckedButton的鼠标滑过按钮图片
        /// </summary>
        public static readonly DependencyProperty OverBrushProperty = DependencyProperty.Register("OverBrush", typeof(ImageBrush), typeof(CheckedButton));
        /// <summary>
        /// 自定义控件CheckedButton的鼠标点击按钮图片
        /// </summary>
        public static readonly DependencyProperty PressedBrushProperty = DependencyProperty.Register("PressedBrush", typeof(ImageBrush), typeof(CheckedButton));
        /// <summary>
        /// 自定义控件CheckedButton的选中状态按钮图片
        /// </summary>
        public static readonly DependencyProperty FocusedBrushProperty = DependencyProperty.Register("FocusedBrush", typeof(ImageBrush), typeof(CheckedButton));
        /// <summary>
        /// 获取或设置鼠标是否选择。
        /// Markup, bindings and styles set the value without the wrapper, so the change is handled in
        /// the property's callback.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(CheckedButton),
            new PropertyMetadata(false, (d, e) => (d as CheckedButton).OnIsSelectedChanged((bool)e.NewValue)));
        /// <summary>
        /// 初始化 <see cref="CheckedButton"/> 类的新实例。
        /// </summary>
        public CheckedButton()
        {
        }

        /// <summary>
        /// 获取或设置自定义控件CheckedButton的常规按钮图片
        /// </summary>
        public ImageBrush NormalBrush
        {
            get
            {
                return this.GetValue(NormalBrushProperty) as ImageBrush;
            }
            set
            {
                this.SetValue(NormalBrushProperty, value);
            }
        }
        /// <summary>
        /// 获取或设置自定义控件CheckedButton的鼠标滑过按钮图片
        /// </summary>
        public ImageBrush OverBrush
        {
            get
            {
                return this.GetValue(OverBrushProperty) as ImageBrush;
            }
            set
            {
                this.SetValue(OverBrushProperty, value);
            }
        }
        /// <summary>
        /// 获取或设置自定义控件CheckedButton的鼠标点击按钮图片
        /// </summary>
        public ImageBrush PressedBrush
        {
            get
            {
                return this.GetValue(PressedBrushProperty) as ImageBrush;
            }
            set
            {
                this.SetValue(PressedBrushProperty, value);
            }
        }
        /// <summary>
        /// 获取或设置自定义控件CheckedButton的选中状态按钮图片
        /// </summary>
        public ImageBrush FocusedBrush
        {
            get
            {
                return this.GetValue(FocusedBrushProperty) as ImageBrush;
            }
            set
            {
                this.SetValue(FocusedBrushProperty, value);
            }
        }
        /// <summary>
        /// 获取或设置鼠标是否选择。
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // The property's default is false, so the cast cannot meet null.
                return ((bool)(this.GetValue(IsSelectedProperty)));
            }
            set
            {
                this.SetValue(IsSelectedProperty, value);
            }
        }
        /// <summary>
        /// Clears the siblings and swaps the background when IsSelected changes.
        /// </summary>
        private void OnIsSelectedChanged(bool value)
        {
            // Siblings are cleared only when the direct parent's base type is an abstract
            // class named Panel, so a parent two levels below Panel does not qualify.
            if (true == value && null != this.Parent && this.Parent.GetType().BaseType.IsAbstract && this.Parent.GetType().BaseType.Name.Equals("Panel"))
            {
                // Each sibling is cleared with false, so its sibling loop never runs and the
                // recursion stops after one level.
                foreach (object obj in (this.Parent as Panel).Children)
                {
                    if (obj is CheckedButton && obj != this)
                    {
                        (obj as CheckedButton).IsSelected = false;
                    }
                }
            }
            // Backgrounds are compared by brush reference and swapped only from the normal or
            // focused picture; a hover or pressed picture is left for the mouse handlers to
            // replace.
            if (true == value && this.Background == NormalBrush)
            {
                this.Background = FocusedBrush;
            }
            if (false == value && this.Background == FocusedBrush)
            {
                this.Background = NormalBrush;
            }
        }
        /// <summary>
        /// 鼠标滑过事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // A selected button keeps its focused picture while hovered, so hover never hides the
            // selection.
            if (true == IsSelected)
            {
                this.Background = FocusedBrush;
            }
            else
            {
                this.Background = OverBrush;
            }
            base.OnMouseEnter(e);
        }
        /// <summary>
        /// 鼠标离开按钮事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (true == IsSelected)
            {
                this.Background = FocusedBrush;
            }
            else
            {
                this.Background = NormalBrush;
            }
            base.OnMouseLeave(e);
        }
        /// <summary>
        /// 鼠标点击按钮事件
        /// </summary>
        protected override void OnClick()
        {
            // Selection is set before base.OnClick, so Click handlers and commands already see
            // this button selected and its siblings cleared.
            IsSelected = true;
            base.OnClick();
        }
        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only a left press shows the pressed picture; other mouse buttons show the hover
            // picture.
            if (true == IsSelected)
            {
                this.Background = FocusedBrush;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                this.Background = PressedBrush;
            }
            else
            {
                this.Background = OverBrush;
            }
            base.OnMouseDown(e);

        }
        /// <summary>
        /// 鼠标松开事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (true == IsSelected)
            {
                this.Background = FocusedBrush;
            }
            else if (e.ChangedButton == MouseButton.Left || e.StylusDevice != null)
            {
                this.Background = NormalBrush;
            }
            else
            {
                this.Background = OverBrush;

            }
            base.OnMouseUp(e);
        }
        /// <summary>
        /// 键盘按下事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys other than Space and Enter return before base.OnKeyDown, so the base button's
            // key handling never sees them.
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                this.Background = PressedBrush;
            }
            else
            {
                return;
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// 键盘松开事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Enter)
            {
                // The focused picture is set before selecting, so OnIsSelectedChanged does not swap
                // it from the normal one, but siblings are still cleared.
                this.Background = FocusedBrush;
                IsSelected = true;
            }
            else
            {
                // As in OnKeyDown, other keys skip base.OnKeyUp entirely.
                return;
            }
            base.OnKeyUp(e);
        }
    }
}
