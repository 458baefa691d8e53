/*
 * Scene path string naming the canvas object under the main camera.
 */
namespace Constant
{
    struct Canvas
    {
        public const string NAME = "Main Camera/Canvas";
    }
}
