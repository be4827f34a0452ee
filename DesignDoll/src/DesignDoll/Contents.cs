/*
 * Loads the application's shared models, fonts, shader effects and textures once into static
 * fields, and precomputes inverse bind-pose matrices for the body, hand and foot skeletons. Init
 * must run before any of those fields is read. It first builds a ServiceContainer holding the
 * GraphicsDeviceService, because ContentManager finds the graphics device by asking its
 * IServiceProvider for IGraphicsDeviceService. Afterwards the hand and foot models share the base
 * model's effect, and SimpleModel meshes draw with the box effect. ServiceContainer maps one type
 * to one instance, and GraphicsDeviceService only hands out a device supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using PipelineLibrary;

namespace DesignDoll
{
    public class Contents
    {
        static public ServiceContainer serviceContainer;
        static public ContentManager MyContent;

        static public Model ManipulatorArrowModel;
        static public Model ManipulatorFKModel;
        static public Model PositionToolModel;
        static public Model ImportToolModel;
        static public Model CameraPositionToolModel;
        static public Model ScaleToolModel;
        static public Model effectIconModel;
        static public SpriteFont infoFont;
        static public SpriteFont debugFont;

        static public Model baseModel, handModel, footModel, morphingModel, uvModel;
        static public Model SimpleModel;    // 素体に用いられている頂点情報

        static public BoneData baseBoneData, handBoneData, footBoneData;   // 素体、手、足の骨データ
        /// <summary>
        /// Each temp array is wrapped, not copied, by its ReadOnlyCollection, so writing into an
        /// array element would change what the matching public collection returns.
        /// </summary>
        static private Matrix[] temp1;
        static private Matrix[] temp2;
        static private Matrix[] temp3;
        static public Effect groundEffect, boxEffect, postprocessEffect, easyShadowPostEffect, gaussEffect, ssaoEffect;                  // 素体を映すシェーダ
        static public Texture2D sketchTexture, randomTexture, white1x1, circle20x20, square20x20, subControllerCircle, subControllerSquare, EnvironmentMapTexture1, EnvironmentMapTexture2;

        static public System.Collections.ObjectModel.ReadOnlyCollection<Matrix> InverseBindPoseMatrix;
        static public System.Collections.ObjectModel.ReadOnlyCollection<Matrix> handInverseBindPoseMatrix;
        static public System.Collections.ObjectModel.ReadOnlyCollection<Matrix> footInverseBindPoseMatrix;

        /// <summary>
        /// Call once, after the GraphicsDevice exists, since ContentManager needs it to create GPU
        /// resources; any load that fails throws and leaves later fields unset.
        /// </summary>
        static public void Init(GraphicsDeviceService graphicsDeviceService)
        {

            serviceContainer = new ServiceContainer();
            serviceContainer.AddService<IGraphicsDeviceService>(graphicsDeviceService);

            MyContent = new ContentManager(serviceContainer);
            // The root is the folder of the executable path in the first command-line argument,
            // plus a Content subfolder joined with a backslash; asset names below are relative to
            // it and carry no extension.
            MyContent.RootDirectory = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) + "\\Content";


            // モデル群
            baseModel = MyContent.Load<Model>(@"model\baseModel");
            morphingModel = MyContent.Load<Model>(@"model\morphingModel");
            handModel = MyContent.Load<Model>(@"model\handModel");
            footModel = MyContent.Load<Model>(@"model\footModel");
            uvModel = MyContent.Load<Model>(@"model\uvModel");
            ManipulatorArrowModel = MyContent.Load<Model>(@"model\arrow");
            ManipulatorFKModel = MyContent.Load<Model>(@"model\FKmanipulator");
            PositionToolModel = MyContent.Load<Model>(@"model\PositionToolModel");
            ImportToolModel = MyContent.Load<Model>(@"model\ImportToolManipulator");
            CameraPositionToolModel = MyContent.Load<Model>(@"model\CameraPositionToolModel");
            ScaleToolModel = MyContent.Load<Model>(@"model\ScaleToolModel");
            effectIconModel = MyContent.Load<Model>(@"model\effectIconModel");
            SimpleModel = MyContent.Load<Model>(@"model\SimpleModel");

            // Font
            debugFont = MyContent.Load<SpriteFont>(@"font\DebugFont");
            infoFont = MyContent.Load<SpriteFont>(@"font\InfoFont");

            // Effect
            groundEffect = MyContent.Load<Effect>(@"model\fx\GroundShader");
            boxEffect = MyContent.Load<Effect>(@"model\fx\BoxShader");
            postprocessEffect = MyContent.Load<Effect>(@"model\fx\PostprocessEffect");
            easyShadowPostEffect = MyContent.Load<Effect>(@"model\fx\EasyShadowPostEffect");
            gaussEffect = MyContent.Load<Effect>(@"model\fx\Gauss");
            ssaoEffect = MyContent.Load<Effect>(@"model\fx\SSAOShader");

            // Texture2D
            sketchTexture = MyContent.Load<Texture2D>(@"texture\SketchTexture");
            randomTexture = MyContent.Load<Texture2D>(@"texture\randomTexture");
            white1x1 = MyContent.Load<Texture2D>(@"texture\white1x1");
            circle20x20 = MyContent.Load<Texture2D>(@"texture\circle20x20");
            square20x20 = MyContent.Load<Texture2D>(@"texture\square20x20");
            subControllerCircle = MyContent.Load<Texture2D>(@"texture\subControllerCircle");
            subControllerSquare = MyContent.Load<Texture2D>(@"texture\subControllerSquare");
            EnvironmentMapTexture1 = MyContent.Load<Texture2D>(@"texture\EnvironmentMap1");
            EnvironmentMapTexture2 = MyContent.Load<Texture2D>(@"texture\EnvironmentMap2");

            // Assigning the same Effect object means parameters set on the base body's effect also
            // apply when the hand and foot are drawn; only the first part of the first mesh is
            // replaced in each.
            handModel.Meshes[0].MeshParts[0].Effect = baseModel.Meshes[0].MeshParts[0].Effect;
            footModel.Meshes[0].MeshParts[0].Effect = baseModel.Meshes[0].MeshParts[0].Effect;

            // Only MeshParts[0] of each mesh is switched to boxEffect; any further parts keep the
            // effect they were loaded with.
            for(int num=0; num<SimpleModel.Meshes.Count; num++)
            {
                SimpleModel.Meshes[num].MeshParts[0].Effect = boxEffect;
            }

            // The content pipeline stores skeleton data in Model.Tag; "as" yields null for any
            // other type, and the BoneCount reads below would then throw.
            baseBoneData = baseModel.Tag as BoneData;
            handBoneData = handModel.Tag as BoneData;
            footBoneData = footModel.Tag as BoneData;

            // 予め素体のBindPoseの逆行列を作っておく
            temp1 = new Matrix[baseBoneData.BoneCount];
            for (int i = 0; i < baseBoneData.BoneCount; i++)
            {
                // The ref local writes the product straight into the array slot without a separate
                // index assignment.
                ref var x = ref temp1[i];
                x = Matrix.CreateFromQuaternion(baseBoneData.InverseBindPose[i].Rotation) *
                    Matrix.CreateTranslation(baseBoneData.InverseBindPose[i].Translation);
            }
            InverseBindPoseMatrix = new System.Collections.ObjectModel.ReadOnlyCollection<Matrix>(temp1);

            // 予め手のBindPoseの逆行列を作っておく
            temp2 = new Matrix[handBoneData.BoneCount];
            for (int i = 0; i < handBoneData.BoneCount; i++)
            {
                ref var x = ref temp2[i];
                x = Matrix.CreateFromQuaternion(handBoneData.InverseBindPose[i].Rotation) *
                    Matrix.CreateTranslation(handBoneData.InverseBindPose[i].Translation);
            }
            handInverseBindPoseMatrix = new System.Collections.ObjectModel.ReadOnlyCollection<Matrix>(temp2);

            // 予め足のBindPoseの逆行列を作っておく
            temp3 = new Matrix[footBoneData.BoneCount];
            for (int i = 0; i < footBoneData.BoneCount; i++)
            {
                ref var x = ref temp3[i];
                x = Matrix.CreateFromQuaternion(footBoneData.InverseBindPose[i].Rotation) *
                    Matrix.CreateTranslation(footBoneData.InverseBindPose[i].Translation);
            }
            footInverseBindPoseMatrix = new System.Collections.ObjectModel.ReadOnlyCollection<Matrix>(temp3);

        }

    }

    // 汎用的なサービスプロバイダ
    public class ServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// The key is the compile-time type T, not the object's runtime type: Init registers under
        /// IGraphicsDeviceService, so a lookup by GraphicsDeviceService itself finds nothing.
        /// Adding the same T twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void AddService<T>(T service) // ジェネリック
        {
            services.Add(typeof(T), service); // typeof(T)でTに渡された型の型情報が取れる
        }

        public Object GetService(Type serviceType)
        {
            object ret;
            // TryGetValue leaves ret null for an unregistered type, so callers get null instead of
            // an exception, as IServiceProvider callers expect.
            services.TryGetValue(serviceType, out ret);
            return ret;
        }
    }

    /// <summary>
    /// Wraps an already created GraphicsDevice so ContentManager can reach it through the service
    /// container; the wrapper neither creates, resets nor disposes the device.
    /// </summary>
    public class GraphicsDeviceService : IGraphicsDeviceService
    {
        GraphicsDevice _GraphicsDevice;
        public GraphicsDevice GraphicsDevice { get { return _GraphicsDevice; } }

        public GraphicsDeviceService(GraphicsDevice d)
        {
            this._GraphicsDevice = d;
        }

        public event EventHandler<EventArgs> DeviceCreated;

        public event EventHandler<EventArgs> DeviceDisposing;

        public event EventHandler<EventArgs> DeviceReset;

        public event EventHandler<EventArgs> DeviceResetting;
    }
}
