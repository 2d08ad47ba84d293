/*
 * Restricts what can be typed or pasted into TextBox and ComboBox controls through an attached
 * InputType value. Setting the value runs InputTypeChanged, which detaches and, unless the type is
 * None, reattaches a KeyDown handler and a paste handler on the element. OnKeyDown blocks every
 * key by default and releases only the keys the chosen type allows, judged partly from the current
 * text. TextBoxPastingEventHandler checks the whole pasted string against an anchored regular
 * expression for the type and, on a match, replaces the control's entire text; the built-in paste
 * is cancelled either way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Garlatix
{
    /// <summary>
    /// テキストボックスに入力内容をチェックする添付プロパティを定義する
    /// </summary>
    public static class TextBoxInputProperty
    {
        /// <summary>
        /// テキストボックスの入力形式
        /// </summary>
        public enum TextBoxInputType
        {
            /// <summary>
            /// 無し
            /// </summary>
            None = 0,
            /// <summary>
            /// 非負の整数
            /// </summary>
            NonNegative,
            /// <summary>
            /// 整数
            /// </summary>
            Integer,
            /// <summary>
            /// 実数
            /// </summary>
            RealNumber,
            /// <summary>
            /// 16進数
            /// </summary>
            Hex,
            /// <summary>
            /// 数値CSV
            /// </summary>
            NumericCsv,
            /// <summary>
            /// 16進数CSV
            /// </summary>
            HexCsv,
            /// <summary>
            /// IPアドレス(IPv4)
            /// </summary>
            IpAddress,
            /// <summary>
            /// Ethernetアドレス(MACアドレス)
            /// </summary>
            EthernetAddress,
        }

        /// <summary>
        /// テキストボック入力オーバー用の添付プロパティ
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.RegisterAttached(
                "InputType",
                typeof(TextBoxInputType),
                typeof(TextBoxInputProperty),
                new UIPropertyMetadata(TextBoxInputType.None, InputTypeChanged));

        /// <summary>
        /// テキストボックス初期値設定用のプロパティ設定メソッド
        /// </summary>
        /// <param name="obj"></param>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
        public static TextBoxInputType GetInputType(DependencyObject obj)
        {
            // Both handlers read the type on every event, so a later change of type takes effect
            // at once.
            return (TextBoxInputType)obj.GetValue(InputTypeProperty);
        }

        /// <summary>
        /// テキストボックス初期値設定用のプロパティ設定メソッド
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        [System.Windows.AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.TextBox))]
        public static void SetInputType(DependencyObject obj, TextBoxInputType value)
        {
            obj.SetValue(InputTypeProperty, value);
        }

        /// <summary>
        /// InputTypePropertyが変更されるたびに、呼び出される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void InputTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // TextBoxでなければスルー
            UIElement element = sender as UIElement;
            // The paste handler is attached to any UIElement, the key handler only to TextBox and
            // ComboBox.
            if (element == null)
            {
                return;
            }

            // 以前に登録したイベントの登録を解除
            if (element is TextBox)
            {
                // Handlers are removed before being added so that setting the property repeatedly
                // never stacks them; a new delegate to the same static method compares equal to
                // the registered one, so removal finds it.
                element.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown));
            }
            else if(element is ComboBox)
            {
                element.RemoveHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown));
            }
            DataObject.RemovePastingHandler(sender, TextBoxPastingEventHandler);

            // 入力チェック時のみイベントを再登録
            if ((TextBoxInputType)e.NewValue != TextBoxInputType.None)
            {
                // With None the element ends up with neither handler and takes input normally.
                if (element is TextBox)
                {
                    element.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown));
                }
                else if (element is ComboBox)
                {
                    element.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown));
                }
                DataObject.AddPastingHandler(sender, TextBoxPastingEventHandler);
            }
        }

        /// <summary>
        /// キー押下した際のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            DependencyObject dependencyobject = sender as DependencyObject;
            if (dependencyobject == null)
            {
                return;
            }

            TextBoxInputType type = GetInputType(dependencyobject);

            string text = null;
            if (dependencyobject is TextBox)
            {
                text = (dependencyobject as TextBox).Text;
            }
            else if (dependencyobject is ComboBox)
            {
                text = (dependencyobject as ComboBox).Text;
            }

            // デフォルトでは無効
            e.Handled = true;

            // Any key pressed with Alt held passes for every type, before the type is examined.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) > 0)
            {
                e.Handled = false;
                return;
            }

            // Delete, Backspace and Tab always pass; any key not allowed by the type's case below,
            // such as arrows, Enter or Home, stays blocked.
            if ((Key.Delete == e.Key) || (Key.Back == e.Key) || (Key.Tab == e.Key))
            {
                e.Handled = false;
                return;
            }

            switch (type)
            {
                // Types tested with Modifiers == None block Shift or Ctrl with a digit, so shifted
                // symbols on the digit row cannot be typed.
                case TextBoxInputType.NonNegative:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        if (((Key.D0 <= e.Key) && (e.Key <= Key.D9)) ||
                            ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9))
                            )
                        {
                            e.Handled = false;
                        }
                    }
                    break;
                case TextBoxInputType.Integer:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        // Minus is allowed only while the control is empty; the check uses the
                        // whole text, not the caret, so a minus cannot be added in front of
                        // existing digits.
                        if (((Key.D0 <= e.Key) && (e.Key <= Key.D9)) || 
                            ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9)) ||
                            ((text.Length == 0) && ((Key.OemMinus == e.Key) || (Key.Subtract == e.Key)))
                            )
                        {
                            e.Handled = false;
                        }
                    }
                    break;
                case TextBoxInputType.RealNumber:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        // A period is allowed once and only after something is typed: "" then "."
                        // is blocked, "3" then "." passes, "3.1" then "." is blocked. A lone minus
                        // counts as text, so "-" then "." passes.
                        if (((Key.D0 <= e.Key) && (e.Key <= Key.D9)) ||
                            ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9)) ||
                            ((text.Length == 0) && ((Key.OemMinus == e.Key) || (Key.Subtract == e.Key)))
                            || (!text.Contains(".") && (text.Length > 0) && ((Key.OemPeriod == e.Key) || (Key.Decimal == e.Key)))
                            )
                        {
                            e.Handled = false;
                        }
                    }
                    break;
                case TextBoxInputType.Hex:
                    // Key.A through Key.F are consecutive enum values, so the range covers exactly
                    // the six hex letters, with or without Shift.
                    if (((Keyboard.Modifiers == ModifierKeys.None) && ((Key.D0 <= e.Key) && (e.Key <= Key.D9))) ||
                        ((Keyboard.Modifiers == ModifierKeys.None) && ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9))) ||
                        (((Keyboard.Modifiers == ModifierKeys.None) || (Keyboard.Modifiers == ModifierKeys.Shift)) && ((Key.A <= e.Key) && (e.Key <= Key.F)))
                        )
                    {
                        e.Handled = false;
                    }
                    break;
                case TextBoxInputType.NumericCsv:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        // No text checks here: digits, minus, period and comma pass anywhere, so
                        // malformed lists can be typed; only a paste is checked against the list
                        // pattern.
                        if (((Key.D0 <= e.Key) && (e.Key <= Key.D9)) ||
                            ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9)) ||
                            (Key.Decimal == e.Key) || (Key.OemMinus == e.Key) || (Key.OemPeriod == e.Key) || (Key.Subtract == e.Key) || (Key.OemComma == e.Key)
                            )
                        {
                            e.Handled = false;
                        }
                    }
                    break;
                case TextBoxInputType.HexCsv:
                    if (((Keyboard.Modifiers == ModifierKeys.None) && ((Key.D0 <= e.Key) && (e.Key <= Key.D9))) ||
                        ((Keyboard.Modifiers == ModifierKeys.None) && ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9))) ||
                        (((Keyboard.Modifiers == ModifierKeys.None) || (Keyboard.Modifiers == ModifierKeys.Shift)) && ((Key.A <= e.Key) && (e.Key <= Key.F))) ||
                        ((Keyboard.Modifiers == ModifierKeys.None) && (Key.OemComma == e.Key))
                        )
                    {
                        e.Handled = false;
                    }
                    break;
                case TextBoxInputType.IpAddress:
                    if (Keyboard.Modifiers == ModifierKeys.None)
                    {
                        // Digits and dots pass in any order; octet ranges are enforced only on
                        // paste.
                        if (((Key.D0 <= e.Key) && (e.Key <= Key.D9)) ||
                            ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9)) ||
                            ((Key.OemPeriod == e.Key) || (Key.Decimal == e.Key))
                            )
                        {
                            e.Handled = false;
                        }
                    }
                    break;
                case TextBoxInputType.EthernetAddress:
                    // Oem1 with Shift types the colon on a US layout; other layouts may put a
                    // different character on that key.
                    if (
                        ((Keyboard.Modifiers == ModifierKeys.None) && ((Key.D0 <= e.Key) && (e.Key <= Key.D9))) ||
                        ((Keyboard.Modifiers == ModifierKeys.None) && ((Key.NumPad0 <= e.Key) && (e.Key <= Key.NumPad9))) ||
                        (((Keyboard.Modifiers == ModifierKeys.None) || (Keyboard.Modifiers == ModifierKeys.Shift)) && ((Key.A <= e.Key) && (e.Key <= Key.F))) ||
                        ((Key.Oem1 == e.Key) && (Keyboard.Modifiers == ModifierKeys.Shift))
                        )
                    {
                        e.Handled = false;
                    }
                    break;
                default:
                    e.Handled = false;
                    break;
            }
        }

        /// <summary>
        /// 貼り付けのイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void TextBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            DependencyObject dependencyobject = sender as DependencyObject;
            if (dependencyobject == null)
            {
                return;
            }

            TextBoxInputType type = GetInputType(dependencyobject);
            // The pasted data is read as a string, and each type's pattern must match the whole of
            // it, anchored at both ends.
            // Data without text reads as empty, which no pattern matches, so the paste is dropped.
            string text = e.DataObject.GetData(typeof(string)) as string ?? string.Empty;
            switch (type)
            {
                case TextBoxInputType.NonNegative:
                    if (!Regex.IsMatch(text, "^([0-9]+)$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.Integer:
                    if (!Regex.IsMatch(text, "^-?([0-9]+)$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.RealNumber:
                    // "-3.5" and "3." match, ".5" does not, since at least one digit must come
                    // before the period.
                    if (!Regex.IsMatch(text, @"^-?([0-9]+[\.]?[0-9]*)$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.Hex:
                    if (!Regex.IsMatch(text, "^([0-9a-fA-F]+)$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.NumericCsv:
                    // Each item uses the real-number form, separated by single commas: "1,-2.5,3"
                    // matches, while "1," and "1,,2" do not.
                    if (!Regex.IsMatch(text, @"^(-?[0-9]+[\.]?[0-9]*,)*(-?[0-9]+[\.]?[0-9]*)$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.HexCsv:
                    if (!Regex.IsMatch(text, @"^(([0-9a-fA-F]+),)*([0-9a-fA-F]+)$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.IpAddress:
                    if (!Regex.IsMatch(text, @"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"))
                    {
                        text = null;
                    }
                    break;
                case TextBoxInputType.EthernetAddress:
                    // Exactly six two-digit hex pairs joined by colons, such as
                    // "00:1A:2b:3C:4d:5E"; hyphen separators do not match.
                    if (!Regex.IsMatch(text, "^([0-9a-fA-F]{2}:){5}([0-9a-fA-F]{2})$"))
                    {
                        text = null;
                    }
                    break;
            }

            // A match replaces the control's whole text rather than inserting at the caret:
            // pasting "12" into "34" leaves "12". A rejected paste leaves the text as it was.
            if (!string.IsNullOrEmpty(text))
            {
                if (dependencyobject is TextBox)
                {
                    dependencyobject.SetValue(TextBox.TextProperty, text);
                }
                else if (dependencyobject is ComboBox)
                {
                    dependencyobject.SetValue(ComboBox.TextProperty, text);
                }
            }
            // Cancelling is unconditional, so the control's own paste never runs and the SetValue
            // above is the only change.
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
