/*
 * Displays either a view passed in directly or a view built from a template for a data object.
 * SourceContent, ContentTemplate and ContentTemplateSelector are bindable properties, and each
 * one's change callback rebuilds Content, so the property changed last decides what is shown. A
 * built view gets SourceContent as its BindingContext. Templates must create a View, because the
 * created content is cast to View.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Controls
{
    public class ContentControl : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
            "ContentTemplate",
            typeof(DataTemplate),
            typeof(ContentControl),
            null,
            propertyChanged: OnContentTemplateChanged);

        public static readonly BindableProperty SourceContentProperty = BindableProperty.Create(
            "SourceContent",
            typeof(object),
            typeof(ContentControl),
            null,
            propertyChanged: OnSourceContentChanged);

        public static readonly BindableProperty ContentTemplateSelectorProperty = BindableProperty.Create(
            "ContentTemplateSelector",
            typeof(DataTemplateSelector),
            typeof(ContentControl),
            null,
            propertyChanged: OnContentTemplateSelectorChanged);

        /// <summary>
        /// Order of choice for a new SourceContent: a value whose type derives from View is shown
        /// as it is, otherwise ContentTemplate is used, then the selector. If none of these
        /// applies, Content keeps its previous view. For example, a plain model object with only a
        /// selector set goes through SelectTemplate.
        /// </summary>
        private static void OnSourceContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContentControl)bindable;
            if (newValue != null && newValue.GetType().IsSubclassOf(typeof(View)))
            {
                control.Content = newValue as View;
            }
            else if (control.ContentTemplate != null)
            {
                var view = (View)control.ContentTemplate.CreateContent();
                view.BindingContext = control.SourceContent;
                control.Content = view;
            }
            else if (control.ContentTemplateSelector != null)
            {
                // The selector receives SourceContent as the item and null as the container. A
                // null template empties Content rather than keeping the old view.
                var template = control.ContentTemplateSelector.SelectTemplate(control.SourceContent, null);
                if (template != null)
                {
                    var view = (View)template.CreateContent();
                    view.BindingContext = control.SourceContent;
                    control.Content = view;
                }
                else
                {
                    control.Content = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds from the template against the current SourceContent, even when SourceContent is
        /// itself a View, and ignores the selector. Setting the template to null therefore empties
        /// Content even if a selector is still set.
        /// </summary>
        private static void OnContentTemplateChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (ContentControl)bindable;
            var template = control.ContentTemplate;
            if (template != null)
            {
                var view = (View)template.CreateContent();
                view.BindingContext = control.SourceContent;
                control.Content = view;
            }
            else
            {
                control.Content = null;
            }
        }

        /// <summary>
        /// Mirrors the template callback but never consults ContentTemplate, so clearing the
        /// selector empties Content even when a template is set.
        /// </summary>
        private static void OnContentTemplateSelectorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var control = (ContentControl)bindable;
            if (control.ContentTemplateSelector != null)
            {
                var template = control.ContentTemplateSelector.SelectTemplate(control.SourceContent, null);
                if (template != null)
                {
                    var view = (View)template.CreateContent();
                    view.BindingContext = control.SourceContent;
                    control.Content = view;
                }
                else
                {
                    control.Content = null;
                }
            }
            else
            {
                control.Content = null;
            }
        }

        public object SourceContent
        {
            get { return GetValue(SourceContentProperty); }
            set { SetValue(SourceContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        public DataTemplateSelector ContentTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(ContentTemplateSelectorProperty); }
            set { SetValue(ContentTemplateSelectorProperty, value); }
        }
    }
}
