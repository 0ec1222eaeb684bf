/*
 * Classifies one argument: text from the caller is trimmed and typed as a user parameter when it
 * starts with "?", otherwise as an expression; cursor arguments are built from a cursor number
 * instead.
 */
using System;
using System.Data;

namespace Caldevan.Data.SqlClient
{
  internal class PsqlArgument 
  {
    private PsqlArgumentType m_argumentType;
    private string m_text;
    private ParameterDirection m_direction = ParameterDirection.Input;


    internal PsqlArgument(string text)
    {
      m_text = text.Trim();

      if (m_text.StartsWith("?"))
      {
        m_argumentType = PsqlArgumentType.USER_PARAMETER;
      }
      else
      {
        m_argumentType = PsqlArgumentType.EXPRESSION;
      }
    }


    internal PsqlArgument(int cursorNumber, ParameterDirection cursorDirection)
    {
      // For example, cursor number 2 gives the text ":cv2". Only cursor arguments take a direction
      // here, while text arguments start as Input.
      m_text = ":cv" + cursorNumber;
      m_argumentType = PsqlArgumentType.CURSOR_PARAMETER;
      m_direction = cursorDirection;
    }
    
    internal PsqlArgumentType Type
    { 
      get{ return m_argumentType; }
    }
    
    internal string Text
    {
      get { return m_text; }
      set { m_text = value; }
    }

    internal ParameterDirection Direction
    {
      get {return m_direction;}
      set {m_direction = value;}
    }
  }
}
