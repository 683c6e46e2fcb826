/*
 * Serializable start and end points of a line, each stored as X and Y.
 */
using System;

namespace QT
{
    [Serializable]
    public class QPoint
    {
        public double X, Y;
    }

    [Serializable]
    public class QLine
    {
        public QPoint 起点 = new QPoint(), 终点 = new QPoint();
    }
}
