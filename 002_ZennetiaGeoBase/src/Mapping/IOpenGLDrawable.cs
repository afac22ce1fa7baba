/*
 * Paired setup and teardown of OpenGL resources.
 */
namespace Zennetia.GeoBase.Mapping
{
    public interface IOpenGLDrawable
    {
        void InitializeOpenGlResources();

        void DestroyOpenGlResources();
    }
}
