// Stand-in for the Signal Studio host framework: the application, root of the models, and the host's single services.
namespace SignalStudio
{
    /// <summary>
    /// The application: the root of the models, which the host sets as their parent.
    /// </summary>
    public class ApplicationBase
    {
        public MatlabModel MatlabModel { get; set; } = new MatlabModel();
    }

    public static class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}
