using Xunit;

// Xamarin.Forms, RxApp, the phone's stores and the service locator are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
