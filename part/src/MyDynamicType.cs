using System;
using System.Windows.Forms;
public class MyDynamicType
{
    private int[] coes;
    private int num1 = 6636321;
    private int num2 = 1193046;
    public MyDynamicType()
    {
        coes = new int[7];
        coes[0] = 33;
        coes[1] = 12;
        coes[2] = 1491;
        coes[3] = 110;
        coes[4] = 5;
        coes[5] = 1552;
        coes[6] = 8;
    }
    public void o(String name, String serial)
    {
        long sum = 's';
        int counter = 1;
        foreach (char c in name)
        {
            // counter starts at 1, so the first character is weighted by coes[1], and the weights
            // cycle every seven characters.
            sum += Math.Abs(c * coes[(counter++) % coes.Length]);
        }
        sum += num1;
        sum -= num2;
        // For "A": 115 + 65*12 + 6636321 - 1193046 = 5444170.
        if (serial == sum.ToString())
        {
            MessageBox.Show("Udało się", "ValleRex");
        }
    }
}
