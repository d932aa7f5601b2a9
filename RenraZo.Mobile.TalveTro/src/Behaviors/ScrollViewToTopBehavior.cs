using System;
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Behaviors
{
    /// <summary>
    /// Brings a scroll view back to the top each time its page appears, e.g. when its tab is
    /// chosen again.
    /// </summary>
    public class ScrollViewToTopBehavior : Behavior<ScrollView>
    {
        private ScrollView _scrollView;
        private Page _page;

        protected override void OnAttachedTo(ScrollView bindable)
        {
            _scrollView = bindable;
            bindable.PropertyChanged += OnScrollViewPropertyChanged;
            FollowPage();
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(ScrollView bindable)
        {
            bindable.PropertyChanged -= OnScrollViewPropertyChanged;
            SetPage(null);
            _scrollView = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnScrollViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The page is set as binding context after the whole tree is built, so by then the
            // page above is found even when the scroll view joined its parent before that did.
            if (e.PropertyName == nameof(Element.Parent) || e.PropertyName == nameof(BindingContext))
                FollowPage();
        }

        private void FollowPage()
        {
            Element element = _scrollView;
            while (element != null && !(element is Page))
                element = element.Parent;
            SetPage(element as Page);
        }

        private void SetPage(Page page)
        {
            if (_page != null)
                _page.Appearing -= OnPageAppearing;
            _page = page;
            if (_page != null)
                _page.Appearing += OnPageAppearing;
        }

        private async void OnPageAppearing(object sender, EventArgs e)
        {
            if (_scrollView != null && _scrollView.ScrollY > 0)
                await _scrollView.ScrollToAsync(0, 0, false);
        }
    }
}
