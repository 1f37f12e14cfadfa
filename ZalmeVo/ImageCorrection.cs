using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;
using MorphShapes = OpenCvSharp.MorphShapes;
using MorphTypes = OpenCvSharp.MorphTypes;
using BorderTypes = OpenCvSharp.BorderTypes;
using Scalar = OpenCvSharp.Scalar;
using ImreadModes = OpenCvSharp.ImreadModes;
using InputArray = OpenCvSharp.InputArray;
using OutputArray = OpenCvSharp.OutputArray;
using FlipMode = OpenCvSharp.FlipMode;
using IEnumerable = System.Collections.IEnumerable;
using InterpolationFlags = OpenCvSharp.InterpolationFlags;
using Size2f = OpenCvSharp.Size2f;
using Point2f = OpenCvSharp.Point2f;
using ContourApproximationModes = OpenCvSharp.ContourApproximationModes;
using Point = OpenCvSharp.Point;
using RetrievalModes = OpenCvSharp.RetrievalModes;
using System.Windows.Media.Imaging;

namespace ZalmeVo
{
    public class ImageCorrection
    {
        private string img = @"d:\图片_1.jpg";
        /// <summary>
        /// 图片分边长
        /// </summary>
        public static int div = 5;

        /// <summary>
        /// 图片裁剪
        /// </summary>
        /// <param name="cutmode">裁剪模式 1:单文件裁剪 2:多文件裁剪</param>
        public Dictionary<int, BitmapSource> Job(BitmapSource bitmapSource, int cutmode, string img)
        {
            Dictionary<int, BitmapSource> Out_BitmapSource = new Dictionary<int, BitmapSource>();
            try
            {
                Mat sourceImage = new Mat(img, ImreadModes.Color);
                Mat gray = new Mat();
                int dilateSize = sourceImage.Cols > sourceImage.Rows ? sourceImage.Cols / 300 : sourceImage.Rows / 300;
                if (dilateSize < 3) { dilateSize = 3; }
                Mat dilateKernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(dilateSize, dilateSize));
                Cv2.MorphologyEx(sourceImage, gray, MorphTypes.Open, dilateKernel, iterations: 4, borderType: BorderTypes.Constant);
                Cv2.MorphologyEx(gray, gray, MorphTypes.Dilate, dilateKernel, iterations: 1, borderType: BorderTypes.Constant);
                Mat cannyoutput = new Mat();
                Cv2.Canny(gray, cannyoutput, 100, 200, 3);
                //寻找轮廓  
                Point[][] contours;
                HierarchyIndex[] hierarchy;
                Cv2.FindContours(cannyoutput, out contours, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple, new Point(0, 0));
                gray.Dispose(); cannyoutput.Dispose(); dilateKernel.Dispose();
                if (contours.Length == 0)
                {
                    sourceImage.Dispose();
                    return null;
                }
                if (contours.Length != 0)
                {
                    double maxArea = 0;
                    int maxIndex = 0;
                    double area = 0;
                    Point[] maxContour = null;
                    Dictionary<int, double> dic = new Dictionary<int, double>();
                    for (int i = 0; i < contours.Length; i++)
                    {
                        area = Cv2.ContourArea(contours[i], false);
                        if (area > 8000L * sourceImage.Cols * sourceImage.Rows / 800 / 600)
                        {
                            dic.Add(i, area);
                            if (area > maxArea)
                            {
                                maxIndex = i;
                                maxArea = area;
                            }
                            RotatedRect _rect = Cv2.MinAreaRect(contours[i]);
                            // 角度换到 -45..45 度（OpenCV 版本不同，MinAreaRect 角度范围不同），长宽随之对调
                            if (Math.Abs(_rect.Angle) > 45) { _rect.Angle -= Math.Sign(_rect.Angle) * 90; _rect.Size = new Size2f(_rect.Size.Height, _rect.Size.Width); }
                            Point2f _center = _rect.Center;    // 矩形中心点  
                            Size2f _size = _rect.Size;      // 矩形的长和宽

                            // 得到矩形区域图片,通过仿射变换
                            Mat m2 = Cv2.GetRotationMatrix2D(_center, _rect.Angle, 1);  // 计算关于中心点的仿射变换矩阵
                            Mat _dst = new Mat();
                            Cv2.WarpAffine(sourceImage, _dst, m2, sourceImage.Size(), InterpolationFlags.Linear, 0); // 对源图像应用刚刚求得的仿射变换

                            int x = (int)(_center.X - _size.Width / 2f);
                            int y = (int)(_center.Y - _size.Height / 2f);
                            int width = (int)_size.Width;
                            int height = (int)_size.Height;


                            // 使用Rect和SubMat从MAT中part出一块和ROI等大的图像（超出图片的部分不取）
                            OpenCvSharp.Rect rectangle = new OpenCvSharp.Rect(x, y, width, height) & new OpenCvSharp.Rect(0, 0, _dst.Cols, _dst.Rows);
                            Mat _part = _dst.SubMat(rectangle);
                            if (_part.Rows > _part.Cols)
                            {
                                Cv2.Transpose(_part, _part);
                                Cv2.Flip(_part, _part, FlipMode.Y);
                            }
                            var bmpSource = BitmapSourceConverter.ToBitmapSource(_part);
                            Out_BitmapSource.Add(i, bmpSource);
                            _part.Dispose(); _dst.Dispose(); m2.Dispose();
                        }
                    }
                    sourceImage.Dispose();
                    if (cutmode==1&Out_BitmapSource!=null)
                    {
                        Dictionary<int, BitmapSource> Out_LargestBitmapSource = new Dictionary<int, BitmapSource>();
                        if (Out_BitmapSource.Count < 1)
                            return Out_LargestBitmapSource;
                        Out_LargestBitmapSource.Add(0, Out_BitmapSource[maxIndex]);
                        return Out_LargestBitmapSource;
                    }
                    else if (cutmode == 2&Out_BitmapSource != null)
                        return Out_BitmapSource;
                }
            }
            catch(Exception)
            {
                return cutmode == 1 ? null : Out_BitmapSource;
            }
            return Out_BitmapSource;
        }

        private Mat ScaleImage(Mat sourceimage, int num = 400)
        {
            Mat srcImage = new Mat();
            div = sourceimage.Cols > sourceimage.Rows ? (sourceimage.Cols / num == 0 ? 1 : sourceimage.Cols / num) : (sourceimage.Rows / num == 0 ? 1 : sourceimage.Rows / num);
            Cv2.Resize(sourceimage, srcImage, new Size(sourceimage.Cols / div, sourceimage.Rows / div), 0, 0, InterpolationFlags.Linear);
            return srcImage;
        }
        /// <summary>
        /// 多文件裁剪
        /// </summary>
        public void CutPicture2()
        {
            Mat sourceImage = new Mat(img, ImreadModes.Color);
            Mat gray = new Mat(img, ImreadModes.Color);
            Mat dilateKernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(3, 3));
            Cv2.MorphologyEx(sourceImage, gray, MorphTypes.Open, dilateKernel, iterations: 4, borderType: BorderTypes.Constant);
            Cv2.MorphologyEx(gray, gray, MorphTypes.Dilate, dilateKernel, iterations: 1, borderType: BorderTypes.Constant);
            Mat cannyoutput = new Mat();
            Cv2.Canny(gray, cannyoutput, 100, 200, 3);
            //寻找轮廓  
            Point[][] contours;
            HierarchyIndex[] hierarchy;
            Cv2.FindContours(cannyoutput, out contours, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple, new Point(0, 0));
            gray.Dispose(); cannyoutput.Dispose(); dilateKernel.Dispose();
            if (contours.Length == 0)
            {
                sourceImage.Dispose();
                return;
            }
            if (contours.Length != 0)
            {
                double maxArea = 0;
                double area = 0;
                Point[] maxContour = null;
                Dictionary<int, double> dic = new Dictionary<int, double>();
                for (int i = 0; i < contours.Length; i++)
                {
                    area = Cv2.ContourArea(contours[i], false);
                    if (area > 1000)
                    {
                        dic.Add(i, area);
                        RotatedRect _rect = Cv2.MinAreaRect(contours[i]);
                        Point2f _center = _rect.Center;    // 矩形中心点  
                        Size2f _size = _rect.Size;      // 矩形的长和宽

                        // 得到矩形区域图片,通过仿射变换
                        Mat m2 = Cv2.GetRotationMatrix2D(_center, _rect.Angle, 1);  // 计算关于中心点的仿射变换矩阵
                        Mat _dst = new Mat();
                        Cv2.WarpAffine(sourceImage, _dst, m2, sourceImage.Size(), InterpolationFlags.Linear, 0); // 对源图像应用刚刚求得的仿射变换

                        int x = (int)(_center.X - _size.Width / 2f);
                        int y = (int)(_center.Y - _size.Height / 2f);
                        int width = (int)_size.Width;
                        int height = (int)_size.Height;


                        // 使用Rect和SubMat从MAT中part出一块和ROI等大的图像（超出图片的部分不取）
                        OpenCvSharp.Rect rectangle = new OpenCvSharp.Rect(x, y, width, height) & new OpenCvSharp.Rect(0, 0, _dst.Cols, _dst.Rows);
                        Mat _part = _dst.SubMat(rectangle);
                        Cv2.ImShow("result1" + i.ToString(), _part);
                        _part.Dispose(); _dst.Dispose(); m2.Dispose();
                    }
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxContour = contours[i];

                    }
                }
            } 
            sourceImage.Dispose();
        }

        private void DrawLine(Point2f[] srcPt, Point2f[] dstPt)
        {
        }
    }
}
