// Stand-in for the phone platform's transforms (System.Windows.Media): Matrix, MatrixTransform,
// TranslateTransform, CompositeTransform and TransformGroup as values, and the bounds a transform maps a rectangle to.
// Nothing is drawn with them.
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    /// <summary>
    /// Turns transforms into matrices in the row-vector form that Matrix.Transform applies (x' =
    /// x·M11 + y·M21 + OffsetX). A TransformGroup multiplies its children's matrices, starting from
    /// identity and going in child order, so its first child is applied first.
    /// </summary>
    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
            : this()
        {
            M11 = m11;
            M12 = m12;
            M21 = m21;
            M22 = m22;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        public static Matrix Identity
        {
            get { return new Matrix(1, 0, 0, 1, 0, 0); }
        }

        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public Point Transform(Point point)
        {
            return new Point(point.X * M11 + point.Y * M21 + OffsetX, point.X * M12 + point.Y * M22 + OffsetY);
        }

        /// <summary>
        /// The matrix that applies first, then second.
        /// </summary>
        internal static Matrix Multiply(Matrix first, Matrix second)
        {
            return new Matrix(
                first.M11 * second.M11 + first.M12 * second.M21,
                first.M11 * second.M12 + first.M12 * second.M22,
                first.M21 * second.M11 + first.M22 * second.M21,
                first.M21 * second.M12 + first.M22 * second.M22,
                first.OffsetX * second.M11 + first.OffsetY * second.M21 + second.OffsetX,
                first.OffsetX * second.M12 + first.OffsetY * second.M22 + second.OffsetY);
        }
    }

    public sealed class MatrixTransform : Transform
    {
        public static readonly DependencyProperty MatrixProperty = DependencyProperty.Register("Matrix", typeof(Matrix), typeof(MatrixTransform), new PropertyMetadata(Matrix.Identity));

        public Matrix Matrix
        {
            get { return (Matrix)GetValue(MatrixProperty); }
            set { SetValue(MatrixProperty, value); }
        }

        internal override Matrix Value
        {
            get { return Matrix; }
        }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        internal override Matrix Value
        {
            get { return new Matrix(1, 0, 0, 1, X, Y); }
        }
    }

    /// <summary>
    /// Scales about (CenterX, CenterY), then translates.
    /// </summary>
    public sealed class CompositeTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));

        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }

        public double ScaleY
        {
            get { return (double)GetValue(ScaleYProperty); }
            set { SetValue(ScaleYProperty, value); }
        }

        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set { SetValue(TranslateXProperty, value); }
        }

        public double TranslateY
        {
            get { return (double)GetValue(TranslateYProperty); }
            set { SetValue(TranslateYProperty, value); }
        }

        public double CenterX
        {
            get { return (double)GetValue(CenterXProperty); }
            set { SetValue(CenterXProperty, value); }
        }

        public double CenterY
        {
            get { return (double)GetValue(CenterYProperty); }
            set { SetValue(CenterYProperty, value); }
        }

        /// <summary>
        /// Only scale about the centre followed by translation goes into this matrix; the phone's
        /// CompositeTransform also has Rotation, SkewX and SkewY, which this class lacks. With
        /// ScaleX 2, CenterX 10 and TranslateX 5, OffsetX is 10 − 20 + 5 = −5, so x 10 maps to 15.
        /// </summary>
        internal override Matrix Value
        {
            get { return new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX + TranslateX, CenterY - ScaleY * CenterY + TranslateY); }
        }
    }

    public sealed class TransformCollection : Collection<Transform>
    {
    }

    /// <summary>
    /// Applies its children in order.
    /// </summary>
    public sealed class TransformGroup : Transform
    {
        private readonly TransformCollection _children = new TransformCollection();

        public TransformCollection Children
        {
            get { return _children; }
        }

        internal override Matrix Value
        {
            get
            {
                var value = Matrix.Identity;
                foreach (var child in _children)
                    value = Matrix.Multiply(value, child.Value);
                return value;
            }
        }
    }
}
