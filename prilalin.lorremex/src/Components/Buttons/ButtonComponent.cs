/*
 * A reusable MAUI content view for a button row that exposes bindable properties for text, text
 * colour, tap command, icon source and tint, an animation flag, and next-icon and separator
 * visibility. The constructor builds the view through InitializeComponent. When the binding
 * context changes, an icon tint behaviour is attached to ButtonIcon using whatever ImgColor holds
 * at that moment. Each CLR property is a thin wrapper that reads and writes its static
 * BindableProperty.
 */
using System;
using System.Linq;

namespace prilalin.lorremex.Components.Buttons {
    public partial class ButtonComponent : global::Microsoft.Maui.Controls.ContentView {
        public ButtonComponent() {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the binding context changes, after the base handler. Each run with a
        /// non-null ImgColor adds another IconTintColorBehavior, and any added earlier stay in
        /// ButtonIcon.Behaviors.
        /// </summary>
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
            // ImgColor defaults to default(Color), which is null because Color is a class, so an
            // unset colour leaves the icon untinted. TintColor is copied once here, so a later
            // ImgColor change does not reach a behaviour that is already attached.
            if (ImgColor != null) {
                ButtonIcon.Behaviors.Add(new CommunityToolkit.Maui.Behaviors.IconTintColorBehavior { TintColor = ImgColor });
            }
        }

        /// <summary>
        /// Text defaults to null when no value is bound or set.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty TextProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("Text", typeof(global::System.String), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), default(global::System.String));

        /// <summary>
        /// Reads and writes go through the bindable store, so values set directly and values set by
        /// a binding share one slot.
        /// </summary>
        public string Text {
            get {
                return (string)GetValue(TextProperty);
            }
            set {
                SetValue(TextProperty, value);
            }
        }
        /// <summary>
        /// Default text colour is read once, when the class is first used: the first merged
        /// dictionary's first merged dictionary must hold a Color keyed "PrilalinBlack".
        /// Application.Current and both dictionaries must exist by then, or this static initialiser
        /// throws.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty TextColorProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("TextColor", typeof(global::Microsoft.Maui.Graphics.Color), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), Microsoft.Maui.Controls.Application.Current.Resources.MergedDictionaries.FirstOrDefault().MergedDictionaries.FirstOrDefault()["PrilalinBlack"] as global::Microsoft.Maui.Graphics.Color);

        /// <summary>
        /// The cast assumes the stored value is a Color or null, which matches the property's
        /// declared type.
        /// </summary>
        public Microsoft.Maui.Graphics.Color TextColor {
            get {
                return (Microsoft.Maui.Graphics.Color)GetValue(TextColorProperty);
            }
            set {
                SetValue(TextColorProperty, value);
            }
        }
        /// <summary>
        /// TapCommand defaults to null, so a row with no bound command has no command to run.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty TapCommandProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("TapCommand", typeof(global::System.Windows.Input.ICommand), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), default(global::System.Windows.Input.ICommand));

        public System.Windows.Input.ICommand TapCommand {
            get {
                return (System.Windows.Input.ICommand)GetValue(TapCommandProperty);
            }
            set {
                SetValue(TapCommandProperty, value);
            }
        }
        /// <summary>
        /// ImgSrc is a plain string property with a null default, not an ImageSource.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty ImgSrcProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("ImgSrc", typeof(global::System.String), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), default(global::System.String));

        public string ImgSrc {
            get {
                return (string)GetValue(ImgSrcProperty);
            }
            set {
                SetValue(ImgSrcProperty, value);
            }
        }
        /// <summary>
        /// Declared as Color with a null default; OnBindingContextChanged treats null as meaning no
        /// tint.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty ImgColorProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("ImgColor", typeof(global::Microsoft.Maui.Graphics.Color), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), default(global::Microsoft.Maui.Graphics.Color));

        public Microsoft.Maui.Graphics.Color ImgColor {
            get {
                return (Microsoft.Maui.Graphics.Color)GetValue(ImgColorProperty);
            }
            set {
                SetValue(ImgColorProperty, value);
            }
        }
        /// <summary>
        /// HasAnimation is off unless a caller sets it.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty HasAnimationProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("HasAnimation", typeof(global::System.Boolean), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), false);

        public bool HasAnimation {
            get {
                return (bool)GetValue(HasAnimationProperty);
            }
            set {
                SetValue(HasAnimationProperty, value);
            }
        }
        /// <summary>
        /// Shown by default, unlike the top separator below.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty IsNextIconVisibleProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("IsNextIconVisible", typeof(global::System.Boolean), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), true);

        public bool IsNextIconVisible {
            get {
                return (bool)GetValue(IsNextIconVisibleProperty);
            }
            set {
                SetValue(IsNextIconVisibleProperty, value);
            }
        }
        /// <summary>
        /// With the top separator hidden and the bottom one shown by default, rows stacked in a
        /// column get one line between neighbours. For example, three default rows show three
        /// lines, one under each row, and none above the first.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty IsTopSeparatorVisibleProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("IsTopSeparatorVisible", typeof(global::System.Boolean), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), false);

        public bool IsTopSeparatorVisible {
            get {
                return (bool)GetValue(IsTopSeparatorVisibleProperty);
            }
            set {
                SetValue(IsTopSeparatorVisibleProperty, value);
            }
        }
        /// <summary>
        /// The bottom separator defaults to true, so a caller must set it to false to drop the line
        /// under the last row.
        /// </summary>
        public static readonly global::Microsoft.Maui.Controls.BindableProperty IsBottomSeparatorVisibleProperty = global::Microsoft.Maui.Controls.BindableProperty.Create("IsBottomSeparatorVisible", typeof(global::System.Boolean), typeof(global::prilalin.lorremex.Components.Buttons.ButtonComponent), true);

        public bool IsBottomSeparatorVisible {
            get {
                return (bool)GetValue(IsBottomSeparatorVisibleProperty);
            }
            set {
                SetValue(IsBottomSeparatorVisibleProperty, value);
            }
        }
    }
}
